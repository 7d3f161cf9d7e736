using System.Runtime.CompilerServices;
using FenleLia.Servicos;

namespace FenleLia.Testes;

public class PaisesTestes
{
    /// <summary>The Portuguese table first; a code the system does not
    /// know comes back as the code; anything not two letters comes back as given.</summary>
    [Theory]
    [InlineData("BR", "Brasil")]
    [InlineData("ZZ", "ZZ")]
    [InlineData("BRA", "BRA")]
    [InlineData(null, "")]
    public void NomeDoPais(string? codigo, string nome) => Assert.Equal(nome, Paises.Nome(codigo!));

    /// <summary>A code outside the table gets the system's name for it, not the code.</summary>
    [Fact]
    public void NomeQueOSistemaSabe()
    {
        var nome = Paises.Nome("nz");
        Assert.Equal(new System.Globalization.RegionInfo("NZ").DisplayName, nome);
        Assert.NotEqual("NZ", nome);
    }

    /// <summary>What the Locais search box does: the typed text without accents, inside the
    /// country's terms (name, code and nicknames).</summary>
    [Theory]
    [InlineData("PL", "Polônia", true)]
    [InlineData("CZ", "República Tcheca", true)]
    [InlineData("US", "EUA", true)]
    [InlineData("BR", "br", true)]
    [InlineData("BR", "", true)]
    [InlineData("BR", "argentina", false)]
    public void BuscaPeloPais(string codigo, string digitado, bool acha) =>
        Assert.Equal(acha, Paises.TermosDeBusca(codigo).Contains(Paises.SemAcento(digitado)));

    [Theory]
    [InlineData("BR", "ms-appx:///Assets/bandeiras/BR.svg")]
    [InlineData(" br ", "ms-appx:///Assets/bandeiras/BR.svg")]
    [InlineData("NZ", null)]
    [InlineData("B1", null)]
    [InlineData("", null)]
    public void Bandeira(string codigo, string? endereco) => Assert.Equal(endereco, Paises.Bandeira(codigo)?.ToString());

    /// <summary>Every flag Bandeira points at is a file under Assets/bandeiras, and every file
    /// there is pointed at.</summary>
    [Fact]
    public void CadaBandeiraTemSeuArquivo()
    {
        var pasta = Path.Combine(Path.GetDirectoryName(Aqui())!, "..", "src", "FenleLia", "Assets", "bandeiras");
        var letras = Enumerable.Range('A', 26).Select(c => (char)c).ToList();
        var apontadas = letras.SelectMany(a => letras.Select(b => Paises.Bandeira($"{a}{b}")))
            .OfType<Uri>().Select(u => Path.GetFileName(u.AbsolutePath)).Order();
        Assert.Equal(Directory.GetFiles(pasta).Select(Path.GetFileName).Order(), apontadas);
    }

    private static string Aqui([CallerFilePath] string caminho = "") => caminho;
}
