/*
 * Defines the dry-run input, a queued job with frame text, an ack flag and an optional sequence
 * number, and the output row carrying order, decision and next action.
 */
namespace Funkbruecke.Core.Kern;

public sealed record SendeauftragTrockenlaufEingabe(
    string Typ,
    string Ziel,
    string Inhalt,
    string Status,
    string RahmenText,
    bool AckErforderlich,
    ushort? Sequenznummer);

public sealed record SendeauftragTrockenlaufZeile(
    int Reihenfolge,
    int WarteschlangenIndex,
    string Typ,
    string Ziel,
    string Klasse,
    int Rang,
    bool Sendefaehig,
    string Entscheidung,
    string Begruendung,
    string Kanalregel,
    string NaechsteAktion);
