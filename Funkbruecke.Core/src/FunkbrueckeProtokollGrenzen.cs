/*
 * Immutable positional records hold protocol layer, compatibility, field-test and freeze data.
 * They carry no logic, and two instances with equal fields compare equal.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeProtokollSchicht(
    string Kennung,
    string Version,
    ProtokollBetriebsstatus Status,
    string Zweck,
    string Grenze);

public sealed record FunkbrueckeProtokollKompatibilitaetsRegel(
    string Bereich,
    string Erwartung,
    ProtokollKompatibilitaetsStatus Status,
    string Wirkung,
    string Diagnose);

public sealed record FunkbrueckeProtokollFeldtestVorgabe(
    string Bereich,
    string Erwartung,
    string Nachweis,
    ProtokollKompatibilitaetsStatus Status,
    string Grenze,
    string MitentwicklerHinweis);

/// <summary>
/// Unlike the other records here, its status is free text rather than an enum value, so any string
/// is accepted.
/// </summary>
public sealed record FunkbrueckeProtokollEinfrierPruefpunkt(
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze);

public sealed record FunkbrueckeProtokollEinfrierEntscheidung(
    string Bereich,
    ProtokollEinfrierEntscheidungStatus Status,
    string GiltFuer,
    string Begruendung,
    string FeldtestUmgang);
