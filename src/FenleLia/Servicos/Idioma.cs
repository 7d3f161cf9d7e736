using System.Globalization;

namespace FenleLia.Servicos;

/// <summary>
/// Escolha do idioma da interface.
///
/// A escolha é guardada no cofre local: já é por aparelho.
/// </summary>
public static class Idioma
{
    private const string ChaveEscolha = "idioma";

    /// <summary>
    /// Both are computed once per run. Escolher does not reset them, so a new choice only applies
    /// on the next launch.
    /// </summary>
    private static Lingua? _atual;
    private static CultureInfo? _cultura;

    /// <summary>Guardado, depois de olhar a escolha gravada e a do sistema.</summary>
    public static Lingua Atual => _atual ??= Decidir();

    /// <summary>
    /// Any Lingua value beyond these three gets the English texts.
    /// </summary>
    public static Textos Textos => Atual switch
    {
        Lingua.Portugues => FenleLia.Servicos.Textos.Portugues,
        Lingua.Espanhol  => FenleLia.Servicos.Textos.Espanhol,
        _                => FenleLia.Servicos.Textos.Ingles,
    };

    private static Lingua Decidir()
    {
        // A saved choice wins over the system culture. A missing, undecryptable or unknown value
        // gives null and falls through.
        if (Escolhida() is { } escolhida)
            return escolhida;

        // O que veio do sistema. Pt-BR cai em português, es-* em espanhol e o
        // resto em inglês: os únicos idiomas que temos para dar.
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "pt" => Lingua.Portugues,
            "es" => Lingua.Espanhol,
            _    => Lingua.Ingles,
        };
    }

    /// <summary>
    /// These codes must match the ones written in Escolher, or a saved choice is read as none.
    /// </summary>
    private static Lingua? Escolhida() => Cofre.Ler(ChaveEscolha) switch
    {
        "pt" => Lingua.Portugues,
        "es" => Lingua.Espanhol,
        "en" => Lingua.Ingles,
        _    => null,
    };

    /// <summary>Grava a escolha; o idioma já lido nesta abertura não muda.</summary>
    public static void Escolher(Lingua lingua)
    {
        try
        {
            Cofre.Guardar(ChaveEscolha, lingua switch
            {
                Lingua.Portugues => "pt",
                Lingua.Espanhol  => "es",
                _                => "en",
            });
        }
        catch (Exception erro)
        {
            // The error is logged, not rethrown. The choice is simply not saved, and the next
            // launch decides again.
            Panes.Registrar("escolher-idioma", erro);
        }
    }

    /// <summary>Para formatar o que for número ou data.</summary>
    public static CultureInfo Cultura => _cultura ??= new CultureInfo(Atual switch
    {
        Lingua.Portugues => "pt-BR",
        Lingua.Espanhol  => "es",
        _                => "en",
    });

    /// <summary>Para o cabeçalho da requisição.</summary>
    public static string Codigo => Atual switch
    {
        Lingua.Portugues => "pt-br",
        Lingua.Espanhol  => "es",
        _                => "en",
    };

}
