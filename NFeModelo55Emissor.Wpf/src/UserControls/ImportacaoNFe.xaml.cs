/*
 * Drives a screen that loads an NF-e XML file, which may first be unpacked from a .7z archive, and
 * parses it into the shared _parse field. From there the user can send, cancel, email, reprint or
 * integrate the document. abrirXml must run first: it clears the form, builds _parse, fills the
 * fields and enables the buttons that fit an authorized note or a homologated event. Every button
 * handler then reads _parse. Each handler calls toggleButton on entry and exit, and reports
 * through msgErro or msgSucesso in the shared message area.
 */
using Microsoft.Win32;
using NFeModelo55Emissor.Zalvivo;
using NFeModelo55Emissor.ZalroRen;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Wpf.Classes;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.Wpf.Windows;
using NFeModelo55Emissor.Xml.Parse;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace NFeModelo55Emissor.Wpf.UserControls
{
	/// <summary>
	/// Interação lógica para ImportacaoNFe.xaml
	/// </summary>
	public partial class ImportacaoNFe : UserControl
	{
		/// <summary>
		/// Parsed document from the last file opened; it stays null until abrirXml has run and is
		/// replaced on every open.
		/// </summary>
		private ParseDocumentoFiscal _parse;

		public ImportacaoNFe ()
		{
			InitializeComponent();

			try
			{
				// A missing or unparsable setting leaves zalvivo false, so the integrate button is
				// hidden only when the setting reads as true.
				bool.TryParse(ConfigurationManager.AppSettings["Zalvivo"], out var zalvivo);

				btnIntegrar.Visibility = zalvivo ? Visibility.Collapsed : Visibility.Visible;
			}
			catch (Exception e)
			{
				Utils.Log(e);
			}
		}

		#region Buttons events

		private void btnAbrir_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			// The dialog also writes the chosen path into tbArquivo, so the plain XML branch below
			// can read it back from there.
			var arquivo = procurarArquivo(tbArquivo, "*.xml", "Arquivo NF-e|*.xml|Arquivo NF-e Compactado|*.xml.7z");

			if (!String.IsNullOrEmpty (arquivo))
			{
				// The archive is extracted into its own folder, and the XML is expected beside it
				// under the same name minus ".7z", e.g. "nota.xml.7z" gives "nota.xml".
				if (arquivo.EndsWith(".7z"))
				{
					var path = Path.GetDirectoryName(arquivo);
					var decompress = NFeModelo55Emissor.Compression.Compression.SevenZip.Decompress(arquivo, path);

					if (decompress)
					{
						var xmlPath = arquivo.Replace(".7z", "");
						abrirXml(xmlPath);
						// The extracted copy is removed once it has been parsed, since _parse
						// already holds the XML text.
						File.Delete(xmlPath);
					}
				}
				else { abrirXml(tbArquivo.Text); }
			}

			// Second toggle re-enables the button; both toggles run even when the dialog was
			// cancelled.
			toggleButton (sender);
		}

		private void btnCancelar_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			try
			{
				// Whitespace is trimmed before counting, so padding cannot reach the 15-character
				// minimum.
				if(tbJustificativa.Text.Trim().Length < 15)
				{
					msgErro("O campo justificativa deve conter ao menos 15 caracteres");
					// The early return skips the final toggle, so the button is re-enabled here to
					// keep the toggle pairs balanced.
					toggleButton (sender);
					return;
				}

				// Cancellation targets only the first note in the parsed document, using the
				// configuration found for its CNPJ.
				var infNFe = _parse.NFes.First().InfNFe;
				var sefaz = new SefazClient();
				var retorno = sefaz.CancelaNFe(Utils.GetConfiguracaoDataContract(infNFe.CNPJ), infNFe.Chave, infNFe.Protocolo, tbJustificativa.Text, 1);

				if (retorno.Sucesso)
				{
					// The service reply is parsed as a fiscal document, and a success message is
					// shown only when it parses as an event; any other type shows nothing.
					var parse = new ParseDocumentoFiscal(retorno.Dados);

					if (parse.TipoDocFiscal == eTipoDocumentoFiscal.Evento)
					{
						msgSucesso(String.Format("{0} - {1}", parse.Evento.Retorno.Status, parse.Evento.Retorno.Motivo));
					}
				}
				else { msgErro("Ocorreu uma exceção ao cancelar a nota! Tente novamente ou entre em contato com nosso suporte."); }
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
				msgErro(ex.Message);
			}

			toggleButton (sender);
		}

		private void btnIntegrar_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			try
			{
				// Only authorized notes and events are integrated; any other document type leaves
				// the form unchanged.
				switch (_parse.TipoDocFiscal)
				{
					case eTipoDocumentoFiscal.NotaAutorizada:
						integracaoNFe();
						break;

					case eTipoDocumentoFiscal.Evento:
						integracaoEvento();
						break;
				}
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
				msgErro(ex.Message);
			}

			toggleButton (sender);
		}

		private async void btnEnviar_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			// The old message is hidden and the layout refreshed before the await, so it
			// disappears before the send begins.
			tbMensagem.Visibility = Visibility.Hidden;

			UpdateLayout();

			// enviarNFe is awaited, so the button stays disabled until the send ends and a failure
			// is shown in the message area.
			try
			{
				await enviarNFe();
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
				msgErro(ex.Message);
			}

			toggleButton (sender);
		}

		private void btnEmail_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			try
			{
				var config = Utils.GetConfiguracaoDataContract(_parse.NFes.First().InfNFe.CNPJ);
				var infNFe = _parse.NFes[0].InfNFe;
				// Every non-digit is stripped from the key so that the file name holds digits
				// only, in the form "<digits>-nfe.xml".
				var cChaveNFe = Regex.Replace(infNFe.Chave, @"\D", "");
				var arqDestinatario = new FileInfo(Path.Combine(config.DiretorioTecno, "Tecnospeed", "XmlDestinatario", $"{cChaveNFe}-nfe.xml"));

				// An existing recipient XML is kept; the parsed XML is written only when no file
				// is there yet.
				if (!arqDestinatario.Exists)
				{
					File.WriteAllText(arqDestinatario.FullName, _parse.Xml);
				}

				var retorno = Utils.GetSefazClient().EnvioEmailNFe(config, infNFe.Chave, infNFe.Destinatario.Email);

				// Success is reported only when the call succeeded and its data is true; any other
				// outcome shows no message.
				if (retorno.Sucesso && retorno.Dados)
				{ 
					msgSucesso($"Os dados da nota fiscal {infNFe.Chave} foram enviados com sucesso para o email {infNFe.Destinatario.Email}!"); 
				}
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
				msgErro(ex.Message);
			}

			toggleButton (sender);
		}

		private void btnBuscar_Click (object sender, RoutedEventArgs e)
		{

		}

		private void btnImprimir_Click (object sender, RoutedEventArgs e)
		{
			toggleButton (sender);

			try
			{
				switch (_parse.TipoDocFiscal)
				{
					case eTipoDocumentoFiscal.NotaAutorizada:
						reimprimirDanfe();
						break;

					case eTipoDocumentoFiscal.Evento:
						reimprimirCCe();
						break;
				}
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
				msgErro(ex.Message);
			}

			toggleButton (sender);
		}

		#endregion

		#region Metodos

		private string procurarArquivo (TextBox txtBox, string defaultExt = null, string filter = null)
		{
			var dialog = new OpenFileDialog();

			dialog.DefaultExt = defaultExt;
			dialog.Filter = filter;
			// When the dialog is cancelled the text box is cleared, and FileName keeps its empty
			// default, so callers receive an empty string.
			txtBox.Text = dialog.ShowDialog().Value ? dialog.FileName : "";

			return dialog.FileName;
		}

		private void abrirXml (String arquivo)
		{
			Cursor = Cursors.Wait;

			// Fields and buttons are reset before parsing, so a document of an unhandled type
			// leaves the form empty with every action disabled.
			formClear();

			using (var sr = File.OpenText(arquivo))
			{
				var xml = sr.ReadToEnd();
				_parse = new ParseDocumentoFiscal (xml);

				switch (_parse.TipoDocFiscal)
				{
					case eTipoDocumentoFiscal.NotaAutorizada: formNFe(); break;
					case eTipoDocumentoFiscal.Evento:
						// An event fills the form only when its return is homologated; otherwise
						// its status and reason appear as an error.
						if (Utils.EventoHomologado(_parse.Evento.Retorno)) { formEvento(); }
						else { msgErro(String.Format("Status do evento: {0} - {1}", _parse.Evento.Retorno.Status, _parse.Evento.Retorno.Motivo)); }
						break;
				}
			}

			Cursor = Cursors.Arrow;
		}

		private void toggleButton (Object sender)
		{
			var btnPressed = sender as Button;

			if (btnPressed != null)
			{
				// Flips the pressed button, so calls must come in pairs; the cursor shows wait
				// while the button is disabled.
				btnPressed.IsEnabled = !btnPressed.IsEnabled;

				Cursor = btnPressed.IsEnabled ? Cursors.Arrow : Cursors.Wait;
			}
		}

		#region Clicks

		/// <summary>
		/// Integração de carta de correção e cancelamento de nota fiscal
		/// </summary>
		private void integracaoEvento ()
		{
			// Events that are not homologated are skipped silently, with no message.
			var eventHomologado = Utils.EventoHomologado(_parse.Evento.Retorno);

			if (eventHomologado)
			{
				var cnpj = Utils.CnpjDaChave(_parse.Evento.Retorno.Chave);
				var chaves = new string[] { _parse.Evento.Retorno.Chave };
				var buscaNFe = new BuscaNFe(cnpj, chaves, null, null, null);
				var pedidos = buscaNFe.Pedidos();

				// The event is sent only when the key search matches exactly one order; zero or
				// several matches leave the form unchanged.
				if (pedidos.Length == 1)
				{
					var integracaoNFe = new IntegracaoNFe(pedidos[0].PedidoId, _parse.Evento.Retorno.Chave, _parse.Xml);

					switch (_parse.Evento.Retorno.TipoEvento)
					{
						// The success messages mark 110111 as the cancellation event and 110110 as
						// the correction letter; any other event code sends nothing.
						case "110111":
							integracaoNFe.EnviarXmlNFe(Utils.NomeArquivo(WebApiClient.Commands.eStatusNota.Cancelada, _parse.Evento.Retorno.Chave), WebApiClient.Commands.eAcao.Cancelamento);
							msgSucesso(String.Format("Os dados do cancelamento da nota fiscal {0} foram enviados com sucesso ao servidor de NF-e!", _parse.Evento.Retorno.Chave));
						break;

						case "110110":
							// The {1:0#} format pads the sequence to at least two digits, e.g. key
							// K with sequence 3 gives "CCeK.03.xml".
							integracaoNFe.EnviarXmlNFe(String.Format(@"CCe{0}.{1:0#}.xml", _parse.Evento.Retorno.Chave, _parse.Evento.Retorno.Sequencia), WebApiClient.Commands.eAcao.CartaCorrecao);
							msgSucesso(String.Format("Os dados da carta de correção da nota fiscal {0} foram enviados com sucesso ao servidor de NF-e!", _parse.Evento.Retorno.Chave));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Integração de xml de nota fiscal
		/// </summary>
		private void integracaoNFe()
		{
			var infNFe = _parse.NFes.First().InfNFe;
			// int.Parse throws on non-numeric series or number, and btnIntegrar_Click catches the
			// exception and shows it as an error.
			var serie = int.Parse (infNFe.Serie);
			var numero = int.Parse (infNFe.Numero);
			// The order is searched by CNPJ, series and number, each passed as a one-element
			// array, instead of by key.
			var buscaNFe = new BuscaNFe(infNFe.CNPJ, null, null, new int[] { serie }, new int[] { numero });
			var pedidos = buscaNFe.Pedidos();

			if (pedidos.Length == 1)
			{
				var integracaoNFe = new IntegracaoNFe(pedidos[0].PedidoId, infNFe.Chave, _parse.Xml);

				integracaoNFe.EnviarXmlNFe(Utils.NomeArquivo(WebApiClient.Commands.eStatusNota.Aceita, infNFe.Chave), WebApiClient.Commands.eAcao.RespostaNFe);

				// The XML is sent before the DANFE; if the DANFE upload fails the user sees an
				// error and no success message.
				if (!integracaoNFe.EnviarDanfe())
				{
					msgErro("Ocorreu um erro ao enviar a Danfe para o servidor de NF-e! Tente novamente.");
					return;
				}

				msgSucesso(String.Format("Os dados da nota fiscal {0} foram enviados com sucesso ao servidor de NF-e!", infNFe.Chave));
			}
		}

		#endregion

		#region Forms

		private void formEvento ()
		{
			var cnpj = Utils.CnpjDaChave(_parse.Evento.Retorno.Chave);
			var chaves = new string[] { _parse.Evento.Retorno.Chave };
			var buscaNFe = new BuscaNFe (cnpj, chaves, null, null, null);
			var nfeInfos = buscaNFe.Executar();

			if (nfeInfos.Count == 1)
			{
				var nfeInfo = nfeInfos.First();
				var infNFe = nfeInfo.Parse.NFes.First().InfNFe;

				// The number and series found by the search win, and the parsed note's own values
				// are used only when those are empty.
				tbNumero.Text = String.IsNullOrEmpty(nfeInfo.Numero) ? infNFe.Numero : nfeInfo.Numero;
				tbSerie.Text = String.IsNullOrEmpty(nfeInfo.Serie) ? infNFe.Serie : nfeInfo.Serie;
				tbProtocolo.Text = _parse.Evento.Retorno.Protocolo;
				tbEmail.Text = _parse.Evento.Retorno.EmailDestinatario;
				btnIntegrar.IsEnabled = true;
			}

			// Printing depends only on the event type, so it is set even when the search did not
			// match exactly one note.
			btnImprimir.IsEnabled = _parse.Evento.Envio.TipoEvento == "110110";
		}

		private void formNFe()
		{
			var infNFe = _parse.NFes[0].InfNFe;

			tbNumero.Text = infNFe.Numero;
			tbSerie.Text = infNFe.Serie;
			tbDestinatario.Text = infNFe.Destinatario.Nome;
			tbEmail.Text = infNFe.Destinatario.Email;
			// All four controls get the same flag, which the code sets true only for an authorized
			// note.
			btnImprimir.IsEnabled =
			tbJustificativa.IsEnabled =
			btnIntegrar.IsEnabled =
			btnCancelar.IsEnabled = _parse.TipoDocFiscal == eTipoDocumentoFiscal.NotaAutorizada;
			// Emailing also needs a recipient address, so an authorized note with no email keeps
			// this button disabled.
			btnEmail.IsEnabled = !String.IsNullOrEmpty(infNFe.Destinatario.Email) && _parse.TipoDocFiscal == eTipoDocumentoFiscal.NotaAutorizada;

			if (_parse.TipoDocFiscal == eTipoDocumentoFiscal.NotaAutorizada)
			{
				tbProtocolo.Text = infNFe.Protocolo;
			}
		}

		private void formClear()
		{
			// The chained assignments give every field the same empty string and every button the
			// same false value.
			tbNumero.Text = tbSerie.Text = tbDestinatario.Text = tbEmail.Text = tbProtocolo.Text = "";
			btnCancelar.IsEnabled =
			btnIntegrar.IsEnabled =
			btnEmail.IsEnabled =
			btnImprimir.IsEnabled =
			tbJustificativa.IsEnabled = false;
			// The message area is made visible and emptied, so any message from the previous
			// document is cleared.
			tbMensagem.Visibility = Visibility.Visible;
			tbMensagem.Text = "";
		}

		#endregion

		#region Emicao

		/// <summary>
		/// Enviar nota fiscal modelo 55
		/// </summary>
		private async Task enviarNFe ()
		{
			var nfe = _parse.NFes.First();

			// Number and series typed into the form replace the parsed values before the XML is
			// sent.
			nfe.AlterarNumero(tbNumero.Text);
			nfe.AlterarSerie(tbSerie.Text);

			var sefaz = new SefazClient();
			var retorno = await sefaz.EnvioNFeAsync(Utils.GetConfiguracaoDataContract(nfe.InfNFe.CNPJ), nfe.Xml);

			if (!retorno.Sucesso)
			{
				var notificacoes = new StringBuilder();

				// Each notification becomes its own line, formatted as "key: value".
				foreach (var key in retorno.Notificacoes.Keys)
				{
					notificacoes.AppendLine(String.Format("{0}: {1}", key, retorno.Notificacoes[key]));
				}
				msgErro(notificacoes.ToString());
			}
			else if (retorno.Dados.StatusLote ==  StatusLote.Rejeitado)
			{
				msgErro(retorno.Dados.Motivo);
			}
			else if (retorno.Dados.Notas.Length == 1)
			{
				var remoteNota = retorno.Dados.Notas[0];

				// Status "100" is the only reply this code reports as success; any other status
				// shows the reason returned by the service.
				if (remoteNota.Status == "100")
				{
					msgSucesso(String.Format("NF-e {0} gerada com sucesso!", remoteNota.Chave));
				}
				else { msgErro(remoteNota.Motivo); }
			}
			else { msgErro("Erro desconhecido!"); }

			// Resets the cursor here too, because the caller's toggle also sets it.
			Cursor = Cursors.Arrow;
		}

		#endregion

		#region mensagens

		/// <summary>
		/// Errors and successes share tbMensagem and differ only in colour, red here and black in
		/// msgSucesso.
		/// </summary>
		private void msgErro(String msg)
		{
			tbMensagem.Visibility = Visibility.Visible;
			tbMensagem.Text = msg;
			tbMensagem.Foreground = Brushes.Red;
		}

		private void msgSucesso (String msg)
		{
			tbMensagem.Visibility = Visibility.Visible;
			tbMensagem.Text = msg;
			tbMensagem.Foreground = Brushes.Black;
		}

		#endregion

		#region Reimpressoes

		/// <summary>
		/// Reimprimir a danfe da nota fiscal.
		/// </summary>
		private void reimprimirDanfe()
		{
			var infNFe = _parse.NFes.First().InfNFe;
			var config = Utils.GetConfiguracaoDataContract(infNFe.CNPJ);
			// The path is built as DiretorioSaida/Danfe/NFe<key digits>.pdf, the file that is
			// opened after generation.
			var arq = Path.Combine(config.DiretorioSaida, "Danfe", String.Format(@"NFe{0}.pdf", Utils.SomenteNumeros(infNFe.Chave)));

			// An earlier PDF at that path is deleted before generation.
			if (File.Exists(arq)) { File.Delete(arq); }

			var gerarPdf = Utils.GetSefazClient().GeraPdfNFe(config, _parse.Xml);

			// Opens the path computed above, not a path returned by the service, unlike
			// reimprimirCCe.
			if (gerarPdf.Sucesso) { Process.Start(arq); }
			else { msgErro("Ocorreu um erro ao gerar o PDF! Tente novamente."); }
		}

		private void reimprimirCCe()
		{
			//110110 - Carta de correção
			if (_parse.Evento.Envio.TipoEvento == "110110")
			{
				var cnpj = Utils.CnpjDaChave(_parse.Evento.Envio.Chave);
				var config = Utils.GetConfiguracaoDataContract(cnpj);
				var arq = Path.Combine(config.DiretorioSaida, "CartaCorrecao", $"CCe{_parse.Evento.Envio.Chave}.pdf");

				if (File.Exists(arq)) File.Delete(arq);

				// Here the service reply's Dados is the file that gets opened, while the delete
				// above uses the locally built CartaCorrecao path.
				var gerarPdf = Utils.GetSefazClient().GeraPdfCCe(config, _parse.Xml);

				if (gerarPdf.Sucesso) { Process.Start(gerarPdf.Dados); }
				else { msgErro("Ocorreu um erro ao gerar o PDF! Tente novamente."); }
			}
			else { msgErro("Funcionalidade indisponível para o tipo de documento."); }
		}

		#endregion
		#endregion
	}
}
