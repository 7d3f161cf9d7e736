/*
 * Checks that a tunnel state line survives EscreverEstado, Separar and LerEstado unchanged, null
 * name and time included.
 */
using FenleLia.Tunel;

namespace FenleLia.Testes;

public class PonteTestes
{
    [Fact]
    public void OEstadoVaiEVoltaPelaLinha()
    {
        var comTroca = new EstadoDoTunel(true, "fenlelia", 1024, 2048, new DateTimeOffset(2026, 12, 13, 10, 0, 0, TimeSpan.Zero));
        Assert.Equal(comTroca, Ponte.LerEstado(Ponte.Separar(Ponte.EscreverEstado(comTroca))));
        var semTroca = new EstadoDoTunel(false, null, 0, 0, null);
        Assert.Equal(semTroca, Ponte.LerEstado(Ponte.Separar(Ponte.EscreverEstado(semTroca))));
        // A line with only these fields reads back as null, not a state.
        Assert.Null(Ponte.LerEstado(Ponte.Separar(Ponte.Montar("OK", "1", "10", "20"))));
    }
}
