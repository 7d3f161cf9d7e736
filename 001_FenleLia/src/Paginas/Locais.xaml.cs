using FenleLia.Servicos;
using Microsoft.UI.Xaml;

namespace FenleLia.Paginas;

/// <summary>
/// O que cada linha da lista de locais mostra.
/// </summary>
public sealed class LinhaDeLocal
{
    public required Servidor Servidor { get; init; }
    public required string Cidade { get; init; }
    public required string Onde { get; init; }
    public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? Bandeira { get; init; }
    public bool RedePropria { get; init; }
    public bool EhOEscolhido { get; init; }
    public required string Procuravel { get; init; }
    public required string Tempo { get; init; }

    /// <summary>
    /// TemBandeira and SemBandeira are always opposite, so exactly one of the flag and its fallback
    /// is visible.
    /// </summary>
    public Visibility TemBandeira => Bandeira is null ? Visibility.Collapsed : Visibility.Visible;
    public Visibility SemBandeira => Bandeira is null ? Visibility.Visible : Visibility.Collapsed;
    public Visibility Escolhido => EhOEscolhido ? Visibility.Visible : Visibility.Collapsed;
}
