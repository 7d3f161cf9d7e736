/*
 * Immutable records for a service reply: a success flag, optional error text, and a nested tunnel
 * state snapshot.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenleLia.Tunel;

/// <summary>
/// Estado is declared non-nullable, so a reply is meant to carry a state even when Ok is false.
/// </summary>
public sealed record RespostaDoServico(bool Ok, string? Erro, EstadoDoTunel Estado);

public sealed record EstadoDoTunel(
    bool NoAr,
    string? Local,
    long Recebido,
    long Enviado,
    DateTimeOffset? UltimoHandshake);
