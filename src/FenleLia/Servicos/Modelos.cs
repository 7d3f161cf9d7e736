using System;
using System.Collections.Generic;

namespace FenleLia.Servicos
{
    public sealed record Servidor(
        string Id,
        string Pais,
        string Cidade,
        string Rede,
        string Endereco);

    public sealed record PaisComCidades(
        string Pais,
        List<Servidor> Cidades);

    /// <summary>
    /// Total is stored apart from Paises, and nothing here keeps it equal to the number of servers
    /// in the lists.
    /// </summary>
    public sealed record ListaDeServidores(
        int Total,
        List<PaisComCidades> Paises);

    /// <summary>
    /// A conta como a API a mostra: o e-mail, o plano (null sem assinatura), os aparelhos e o
    /// limite deles, e se a conta pode conectar.
    /// </summary>
    public sealed record Painel(
        string Email,
        Plano? Plano,
        List<Aparelho> Aparelhos,
        int? LimiteAparelhos,
        bool PodeConectar);

    public sealed record Plano(
        string Codigo,
        string? Fim,
        string? Canal);

    public sealed record Aparelho(
        string Id,
        string Nome,
        string Plataforma,
        string? UltimoUsoEm);

    public sealed record AparelhoCriadoRedePropria(
        string Id);

    public sealed record ConfiguracaoDoTunel(
        string Conteudo,
        string Nome);

    /// <summary>
    /// The JsonPropertyName strings are the keys read from the remote manifest, so the C#
    /// properties can be renamed freely, but changing these strings stops those fields from being
    /// read.
    /// </summary>
    public sealed record Manifesto(
        [property: System.Text.Json.Serialization.JsonPropertyName("versao")]
        string Versao,
        [property: System.Text.Json.Serialization.JsonPropertyName("arquivo")]
        string Arquivo,
        [property: System.Text.Json.Serialization.JsonPropertyName("sha256")]
        string Sha256);

    /// <summary>
    /// Versão disponível do FenleLia anunciada pelo manifesto remoto.
    /// </summary>
    /// <param name="Numero">Versão semântica oficial (ex.: 1.3.0).</param>
    /// <param name="Arquivo">URL absoluta do instalador (.exe) a ser baixado/aberto.</param>
    /// <param name="Sha256">Hash SHA256 do instalador.</param>
    public sealed record VersaoNova(
        System.Version Numero,
        Uri Arquivo,
        string Sha256);
}
