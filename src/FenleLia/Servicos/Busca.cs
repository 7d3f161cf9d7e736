namespace FenleLia.Servicos;

/// <summary>
/// O que a procura de atualização achou: o resultado e, se houver, a
/// versão nova.
/// </summary>
public sealed record Busca(ResultadoDaBusca Resultado, VersaoNova? Nova = null);
