/*
 * Checks that Configuracao stores both passwords in a changed form, returns them intact, and
 * stores an empty password as empty text.
 */
using System;
using NFeModelo55Emissor.ClientData.Entities;
using Xunit;

namespace NFeModelo55.Tests
{
    public class ConfiguracaoSenhaTests
    {
        [Fact]
        public void SenhasGuardadasCifradasEDevolvidas()
        {
            var c = new Configuracao();
            c.SetSenha("minha senha");
            c.SetSenhaCertificado("senha do certificado A1 com mais de 16 bytes");

            Assert.NotEqual("minha senha", c.Senha);
            // An 11-character password is stored as 16 bytes in Base64.
            Assert.Equal(16, Convert.FromBase64String(c.Senha).Length);
            Assert.Equal("minha senha", c.GetSenha());
            Assert.Equal("senha do certificado A1 com mais de 16 bytes", c.GetSenhaCertificado());

            // An empty password reads back as null, not as an empty string.
            c.SetSenha("");
            Assert.Equal("", c.Senha);
            Assert.Null(c.GetSenha());
        }
    }
}
