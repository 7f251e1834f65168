/*
 * Immutable positional records carry the inputs and results of two mesh assessments:
 * acknowledgement-timeout handling for a sent packet, and pairing field proofs for the outbound
 * and return paths.
 */
using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The current time comes in as Jetzt, so an instance describes one fixed moment.
/// </summary>
public sealed record Fb2MeshAckTimeoutLage(
    string PaketId,
    DateTimeOffset GesendetAm,
    DateTimeOffset Jetzt,
    int Sendeversuche,
    int MaximaleSendeversuche,
    TimeSpan AntwortTimeout,
    bool RueckmeldungEingetroffen,
    bool ErsatzrouteVorhanden);

/// <summary>
/// Nothing here stops several Soll flags being true at once.
/// </summary>
public sealed record Fb2MeshAckTimeoutBewertung(
    bool TimeoutFaellig,
    bool SollWiederholen,
    bool SollErsatzrouteVersuchen,
    bool SollFehlerantwortErzeugen,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// Record equality compares Nachweise by reference, so equal contents in different collections are
/// not equal.
/// </summary>
public sealed record Fb2MeshFeldnachweisPaarLage(
    IEnumerable<Fb2Feldnachweis> Nachweise,
    string HinwegVonStation,
    string HinwegNachStation,
    string RueckwegVonStation,
    string RueckwegNachStation);

public sealed record Fb2MeshFeldnachweisPaarBewertung(
    bool HinwegNachweisVorhanden,
    bool RueckwegNachweisVorhanden,
    bool FreigabeketteVollstaendig,
    Fb2Feldnachweis HinwegNachweis,
    Fb2Feldnachweis RueckwegNachweis,
    string Status,
    string Detail,
    string NaechsteAktion);
