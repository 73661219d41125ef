// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only) and for the
// tax authority's web services it talks to. Enumerations used by the callers.
namespace NFeX
{
    public enum Ambiente
    {
        Producao = 1,
        Homologacao = 2
    }

    public enum TipoNSU
    {
        nkUltimo,
        nkEspecifico
    }

    public interface IspdNFeX
    {
        string ConsultarCadastro(string documento, string tipo, string uf);
        string ListarCertificados(string separador);
    }
}
