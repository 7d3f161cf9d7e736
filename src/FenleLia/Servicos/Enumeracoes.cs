/*
 * Declares four enumerations with default zero-based values, so each first member (Desprotegido,
 * Portugues, Atualizado, Sim) is its type's default value.
 */
namespace FenleLia.Servicos
{
    public enum EstadoConexao
    {
        Desprotegido,
        Mudando,
        Protegido,
    }

    public enum Lingua
    {
        Portugues,
        Espanhol,
        Ingles,
    }

    public enum ResultadoDaBusca
    {
        Atualizado,
        HaVersaoNova,
        NaoConsegui,
    }

    public enum TabelaCompleta
    {
        Sim,
    }
}
