namespace FenleLia.Servicos;

/// <summary>
/// O que a página deve mostrar para um ID: a resposta da base e, se houver,
/// a versão nova.
/// </summary>
public sealed record Busca(ResultadoDaBusca Resultado, VersaoNova? Nova = null);
