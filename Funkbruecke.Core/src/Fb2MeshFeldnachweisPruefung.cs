/*
 * Decides whether a mesh forwarding pre-decision is backed by a recorded FB2 QSO proof with the
 * next hop. Bewerte first returns early for non-candidates and for candidates without a next hop.
 * Otherwise it normalizes both call signs and keeps proofs that Fb2FeldnachweisPruefung rates
 * mesh-capable and that link the own station with the hop in either direction. It then reports the
 * newest of these proofs together with the match count. The class keeps no state, and every result
 * is built fresh from its inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Verbindet eine FB2-Mesh-Weiterleitvorentscheidung mit echten FB2-QSO-Nachweisen.
///
/// Diese Prüfung aktiviert nichts und sendet nichts. Sie verhindert nur, dass eine
/// noch nicht geklärte Route als technisch freigegebener Mesh-Kandidat erscheint.
/// </summary>
public sealed record Fb2MeshFeldnachweisKopplung(
    bool FeldnachweisVorhanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    int PassendeNachweise,
    Fb2Feldnachweis? Nachweis);

public static class Fb2MeshFeldnachweisPruefung
{
    /// <summary>
    /// Both the proof sequence and the pre-decision must be non-null. eigeneStation may be null or
    /// blank, in which case it compares as UNBEKANNT.
    /// </summary>
    public static Fb2MeshFeldnachweisKopplung Bewerte(
        IEnumerable<Fb2Feldnachweis> nachweise,
        string? eigeneStation,
        Fb2MeshWeiterleitungsBewertung vorentscheidung)
    {
        ArgumentNullException.ThrowIfNull(nachweise);
        ArgumentNullException.ThrowIfNull(vorentscheidung);

        if (!vorentscheidung.IstMeshKandidat)
        {
            return new Fb2MeshFeldnachweisKopplung(
                FeldnachweisVorhanden: false,
                Status: "FB2-Mesh-Feldnachweis: kein Mesh-Kandidat.",
                Detail: vorentscheidung.Detail,
                NaechsteAktion: "Normalen Direktpfad auswerten.",
                PassendeNachweise: 0,
                Nachweis: null);
        }

        // Pre-decisions from Fb2MeshWeiterleitungsPruefung that are locked or lack a route set
        // NaechsterHop to null, so they end here rather than reaching the proof search.
        if (string.IsNullOrWhiteSpace(vorentscheidung.NaechsterHop))
        {
            return new Fb2MeshFeldnachweisKopplung(
                FeldnachweisVorhanden: false,
                Status: "FB2-Mesh-Feldnachweis: nächster Hop fehlt.",
                Detail: "Ohne nächsten Hop kann kein passender Feldnachweis zugeordnet werden.",
                NaechsteAktion: "Route neu berechnen und danach Feldnachweise prüfen.",
                PassendeNachweise: 0,
                Nachweis: null);
        }

        string eigene = NormalisiereRufzeichen(eigeneStation);
        string hop = NormalisiereRufzeichen(vorentscheidung.NaechsterHop);

        // Results are ordered newest first by ErfasstAm, and Sequenznummer breaks ties: two proofs
        // recorded at the same time with sequences 7 and 9 come out as 9, then 7. The array is
        // built once, so the newest element and the count come from the same evaluation.
        Fb2Feldnachweis[] passende = nachweise
            .Where(nachweis => Fb2FeldnachweisPruefung.Bewerte(nachweis).IstMeshTauglich)
            .Where(nachweis => PasstZurVerbindung(nachweis, eigene, hop))
            .OrderByDescending(nachweis => nachweis.ErfasstAm)
            .ThenByDescending(nachweis => nachweis.Sequenznummer)
            .ToArray();

        // An empty match list yields null here, which leads to the no-proof result.
        Fb2Feldnachweis? neuester = passende.FirstOrDefault();
        if (neuester is null)
        {
            return new Fb2MeshFeldnachweisKopplung(
                FeldnachweisVorhanden: false,
                Status: $"FB2-Mesh-Feldnachweis: kein Nachweis für {hop}.",
                Detail: "Es gibt noch keinen mesh-tauglichen echten FB2-QSO-Nachweis zwischen eigener Station und nächstem Hop.",
                NaechsteAktion: "Erst einen bestätigten FB2-Feldnachweis mit dieser Nachbarstation speichern.",
                PassendeNachweise: 0,
                Nachweis: null);
        }

        return new Fb2MeshFeldnachweisKopplung(
            FeldnachweisVorhanden: true,
            Status: $"FB2-Mesh-Feldnachweis vorhanden: {hop}.",
            Detail: $"Neuester Nachweis {neuester.NachweisId}, {neuester.Frequenz}, {neuester.Modus}, Sequenz {neuester.Sequenznummer}; {passende.Length} passende Nachweis(e).",
            NaechsteAktion: "Bedienfreigabe, Kanalprüfung, Horchfenster und Sendesicherheit prüfen.",
            PassendeNachweise: passende.Length,
            Nachweis: neuester);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, either direction matches: own station as sender
    /// with the hop as counterpart, or the hop as sender with the own station as counterpart. Both
    /// sides are normalized first, so letter case and surrounding spaces do not matter.
    /// </summary>
    private static bool PasstZurVerbindung(Fb2Feldnachweis nachweis, string eigeneStation, string naechsterHop)
    {
        string bannerAbsender = NormalisiereRufzeichen(nachweis.EigeneStation);
        string bannerGegenstation = NormalisiereRufzeichen(nachweis.Gegenstation);

        return bannerAbsender.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase) &&
               bannerGegenstation.Equals(naechsterHop, StringComparison.OrdinalIgnoreCase) ||
               bannerAbsender.Equals(naechsterHop, StringComparison.OrdinalIgnoreCase) &&
               bannerGegenstation.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Trims and upper-cases the call. Null, empty or whitespace-only input becomes UNBEKANNT, so
    /// two missing calls compare as equal.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen)
    {
        string wert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(wert) ? "UNBEKANNT" : wert;
    }
}
