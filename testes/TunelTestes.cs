/*
 * Checks Tunel where the native WireGuard library is absent: the state stays down, and NovoPar and
 * Subir throw DependenciaDoTunelAusente naming wireguard.dll. GravarConfiguracao writes the
 * received text to CaminhoDaConfiguracao and adds the private key only when it is missing.
 * ConfiguracaoValida then judges the file on disk.
 */
using System.Text;
using FenleLia.Tunel;

namespace FenleLia.Testes;

public class TunelTestes
{
    [Fact]
    public void SemAsBibliotecasNativasOTunelNaoSobe()
    {
        Assert.False(Tunel.Tunel.Estado().NoAr);
        Assert.Equal("wireguard.dll", Assert.Throws<DependenciaDoTunelAusente>(() => Tunel.Tunel.NovoPar()).Biblioteca);
        Assert.Equal("wireguard.dll", Assert.Throws<DependenciaDoTunelAusente>(Tunel.Tunel.Subir).Biblioteca);
    }

    [Theory]
    [InlineData("\uFEFF[Interface]\nAddress = 10.0.0.2/32\n[Peer]\n", "[Interface]\nPrivateKey = chave\nAddress = 10.0.0.2/32\n[Peer]\n")]
    [InlineData("[Interface]\nPrivateKey = outra\n", "[Interface]\nPrivateKey = outra\n")]
    public void GravarPoeAChaveSoQuandoFaltaETiraOBom(string recebida, string gravada)
    {
        // The key ' chave\n' is trimmed before insertion and a leading BOM in the text is dropped,
        // while an existing PrivateKey line is kept unchanged.
        Tunel.Tunel.GravarConfiguracao(recebida, " chave\n");
        Assert.Equal(gravada, File.ReadAllText(Tunel.Tunel.CaminhoDaConfiguracao, Encoding.UTF8));
        Assert.True(Tunel.Tunel.ConfiguracaoValida());
        // ApagarConfiguracao returns true after removing the file, and a missing file is never
        // valid.
        Assert.True(Tunel.Tunel.ApagarConfiguracao());
        Assert.False(File.Exists(Tunel.Tunel.CaminhoDaConfiguracao));
        Assert.False(Tunel.Tunel.ConfiguracaoValida());
    }

    [Theory]
    [InlineData(true, "[Interface]\n")]
    [InlineData(false, "[Peer]\n")]
    public void ConfiguracaoInvalida(bool comBom, string texto)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Tunel.Tunel.CaminhoDaConfiguracao)!);
        // UTF8Encoding(true) writes a BOM; a file with a BOM, or one that opens with Peer, is not
        // valid.
        File.WriteAllText(Tunel.Tunel.CaminhoDaConfiguracao, texto, new UTF8Encoding(comBom));
        Assert.False(Tunel.Tunel.ConfiguracaoValida());
        Tunel.Tunel.ApagarConfiguracao();
    }
}
