using FenleLia.Servicos;

namespace FenleLia.Testes;

public class IdiomaTestes
{
    /// <summary>The /prova-idioma rule: every string of the three tables is filled.</summary>
    [Fact]
    public void CadaTabelaTemTodasAsFrases()
    {
        var frases = typeof(Textos).GetProperties();
        Assert.NotEmpty(frases);
        foreach (var tabela in new[] { Textos.Portugues, Textos.Espanhol, Textos.Ingles })
        {
            var vazias = frases.Where(p => string.IsNullOrWhiteSpace(p.GetValue(tabela) as string)).Select(p => p.Name);
            Assert.Empty(vazias);
        }
    }
}
