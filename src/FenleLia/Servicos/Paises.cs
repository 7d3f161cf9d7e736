using System.Globalization;
using System.Text;
using System.Text.Json;

namespace FenleLia.Servicos;

public static class Paises
{
    // ── Nomes ────────────────────────────────────────────────────────────────
    // Primeiro o nome em português daqui; depois o que o sistema souber; e o
    // código, como último recurso.

    private static readonly Dictionary<string, string> EmPortugues = new(StringComparer.Ordinal)
    {
        ["AE"] = "Emirados Árabes Unidos", ["AR"] = "Argentina", ["AU"] = "Austrália",
        ["BE"] = "Bélgica", ["BG"] = "Bulgária", ["BR"] = "Brasil", ["CA"] = "Canadá",
        ["CH"] = "Suíça", ["CL"] = "Chile", ["CO"] = "Colômbia", ["CZ"] = "Tchéquia",
        ["DE"] = "Alemanha", ["DK"] = "Dinamarca", ["ES"] = "Espanha", ["FI"] = "Finlândia",
        ["FR"] = "França", ["GB"] = "Reino Unido", ["GR"] = "Grécia",
        ["HK"] = "Hong Kong", ["ID"] = "Indonésia", ["IE"] = "Irlanda",
        ["IL"] = "Israel", ["IN"] = "Índia", ["IT"] = "Itália", ["JP"] = "Japão",
        ["KE"] = "Quênia", ["MA"] = "Marrocos", ["MD"] = "Moldávia", ["MX"] = "México",
        ["NL"] = "Países Baixos", ["NO"] = "Noruega", ["PH"] = "Filipinas",
        ["PK"] = "Paquistão", ["PL"] = "Polônia", ["PT"] = "Portugal", ["PY"] = "Paraguai",
        ["RO"] = "Romênia", ["RU"] = "Rússia", ["SE"] = "Suécia", ["SG"] = "Singapura",
        ["SI"] = "Eslovênia", ["TH"] = "Tailândia", ["TR"] = "Turquia", ["UA"] = "Ucrânia",
        ["US"] = "Estados Unidos", ["ZA"] = "África do Sul",
    };

    /// O nome do país em português. Cai no sistema, e do sistema no código.
    public static string Nome(string codigo)
    {
        // Trimmed and uppercased, so " br" and "BR" hit the same entry. Anything not two
        // characters long comes back as given, with null turned into an empty string.
        string c = (codigo ?? "").Trim().ToUpperInvariant();
        if (c.Length != 2)
            return codigo ?? "";

        if (EmPortugues.TryGetValue(c, out var nome))
            return nome;

        // RegionInfo throws for codes it does not know, and then the code itself is the name
        // shown.
        try { return new RegionInfo(c).DisplayName; }
        catch { return c; }
    }

    /// Tira acento e põe em minúsculas: “canada”, “republica”.
    public static string SemAcento(string texto)
    {
        if (string.IsNullOrEmpty(texto))
            return "";

        // FormD splits "ô" into "o" plus a combining mark. Dropping the NonSpacingMark characters
        // leaves the bare letter, so "Polônia" becomes "polonia".
        string separado = texto.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(separado.Length);
        foreach (char ch in separado)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                sb.Append(ch);
        }
        // FormC recomposes what is left before lowercasing.
        return sb.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
    }

    /// O que a caixa de buscar compara a digitação: o nome, a sigla e os
    /// apelidos, sem acento.
    public static string TermosDeBusca(string codigo)
    {
        string c = (codigo ?? "").Trim().ToUpperInvariant();
        // Example: "BR" gives "brasil br".
        string termos = SemAcento(Nome(c)) + " " + SemAcento(c);

        // Nicknames are appended without passing through SemAcento, so the table keeps them
        // lowercase and unaccented.
        if (Apelidos.TryGetValue(c, out var extras))
            termos += " " + string.Join(" ", extras);

        return termos;
    }

    /// Apelidos em português, além do nome oficial: quem busca digita o que
    /// sai da boca.
    private static readonly Dictionary<string, string[]> Apelidos = new(StringComparer.Ordinal)
    {
        ["US"] = ["eua", "usa", "estados unidos da america"],
        ["GB"] = ["inglaterra", "uk", "gra-bretanha", "gra bretanha"],
        ["NL"] = ["holanda"],
        ["CZ"] = ["republica tcheca", "chequia", "tcheca"],
        ["AE"] = ["dubai", "emirados"],
        ["CH"] = ["suica"],
        ["HK"] = ["china"],
        ["KE"] = ["kenia"],
        ["MD"] = ["moldova"],
        ["MA"] = ["marrocos", "maroc"],
    };

    // ── Bandeiras ────────────────────────────────────────────────────────────
    // Dos Assets do app, não da internet: bandeira não depende de rede.

    private static readonly HashSet<string> Temos = new(StringComparer.Ordinal)
    {
        "AE","AR","AU","BE","BG","BR","CA","CH","CL","CO","CZ","DE","DK","ES","FI","FR",
        "GB","GR","HK","ID","IE","IL","IN","IT","JP","KE","MA","MD","MX","NL","NO","PH",
        "PK","PL","PT","PY","RO","RU","SE","SG","SI","TH","TR","UA","US","ZA",
    };

    /// A bandeira do país, do pacote. Siglas sem bandeira no pacote devolvem
    /// null, e o chamador põe o globo.
    public static Uri Bandeira(string codigo)
    {
        string c = (codigo ?? "").Trim().ToUpperInvariant();
        // Only two ASCII capital letters reach the asset path below. Anything else gets null.
        if (c.Length != 2 || !c.All(char.IsAsciiLetterUpper))
            return null;

        // Temos has to match the SVG files under Assets/bandeiras. A code listed here without its
        // file yields a URI with nothing behind it.
        return Temos.Contains(c) ? new Uri($"ms-appx:///Assets/bandeiras/{c}.svg") : null;
    }
}
