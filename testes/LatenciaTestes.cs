using FenleLia.Servicos;

namespace FenleLia.Testes;

public class LatenciaTestes
{
    /// <summary>A blank host is not tried, a name that does not resolve does not answer, and the
    /// sentence follows the route and the count.</summary>
    [Theory]
    [InlineData("localhost", false, 1)]
    [InlineData("localhost", true, 1)]
    [InlineData("nao-existe.invalid", false, 0)]
    public async Task Medir(string host, bool peloTunel, int responderam)
    {
        Assert.Equal(responderam, await Latencia.Medir([("a", host), ("b", " "), ("c", "tambem-nao.invalid")], peloTunel));

        Assert.Equal(2, Latencia.Tentados);
        Assert.Equal(responderam, Latencia.Responderam);
        Assert.Equal(responderam == 1, Latencia.Medidas.ContainsKey("a"));
        var t = Idioma.Textos;
        Assert.Equal(responderam == 0 ? t.NenhumLocalRespondeu
            : peloTunel ? string.Format(t.MedidosPeloTunel, 1)
            : string.Format(t.ResponderamDeTentados, 1, 2), Latencia.Recado);
    }
}
