using static FenleLia.Servicos.Idioma;
using Microsoft.UI.Xaml;

namespace FenleLia.Paginas;

/// <summary>
/// Uma linha da lista de aparelhos da página Conta.
/// </summary>
public sealed class LinhaDeAparelho
{
    /// <summary>
    /// Required init members mean every row must be built with Id, Nome, Detalhe and Icone set;
    /// Este defaults to false.
    /// </summary>
    public required string Id { get; init; }
    public required string Nome { get; init; }
    public required string Detalhe { get; init; }
    public required string Icone { get; init; }
    public bool Este { get; init; }

    /// <summary>
    /// Exactly one of EhEste and PodeRemover is Visible for any row, so the "this computer" mark
    /// and the remove option never appear together.
    /// </summary>
    public Visibility EhEste => Este ? Visibility.Visible : Visibility.Collapsed;
    public Visibility PodeRemover => Este ? Visibility.Collapsed : Visibility.Visible;

    // Textos desta página, para ligar no .xaml como os das outras.
    public string TextoEsteComputador => Textos.EsteComputador;
    public string TextoRemover => Textos.Remover;
}
