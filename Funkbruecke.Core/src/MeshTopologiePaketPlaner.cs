/*
 * Picks which mesh links a station puts into one radio topology beacon, capped by a per-beacon
 * link budget. Links are filtered by activity, age and callsign, reduced to the best link per
 * direction, and sorted by callsign. When more remain than the budget allows, each sequence value
 * selects one budget-sized window. The same file also declares route and reachability records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reine, testbare Planung für SCHRITT-6S.5r. Dieser lokale Helfer wählt die Topologielinks
/// einer kompakten RNS-Bake innerhalb des Rahmenbudgets, ohne Seiteneffekte.
/// </summary>
public static class MeshTopologiePaketPlaner
{
    /// <summary>
    /// Standardobergrenze einer Funk-Topologieaktualisierung: bis zu zwei aktive, aktuelle,
    /// eindeutige Links je Bake. Mehr Kandidaten werden über die Sequenz rotiert.
    /// </summary>
    public const int StandardFunkTopologieLinkBudget = 2;

    public static IReadOnlyList<MeshLink> WaehleFunkTopologieLinks(
        string eigenesRufzeichen,
        IEnumerable<MeshLink> links,
        DateTimeOffset jetzt,
        TimeSpan maximalesAlter,
        int linkBudget = StandardFunkTopologieLinkBudget,
        int sequenz = 0)
    {
        // An own callsign that is blank after normalisation, or a budget of zero or less, yields
        // an empty list.
        var eigenes = StationsProfilPruefung.NormalisiereRufzeichen(eigenesRufzeichen);
        if (string.IsNullOrWhiteSpace(eigenes) || linkBudget <= 0)
        {
            return Array.Empty<MeshLink>();
        }

        // Links that touch the own station and self-loops are dropped. The group key "VON>NACH"
        // ignores case and keeps direction, so A>B and B>A stay separate. Each group keeps its
        // link with the highest trust, then the best signal, then the lowest loss, then the lowest
        // latency. The final sort by callsigns fixes the order that the rotation windows depend
        // on.
        var kandidaten = links
            .Where(link => link.Aktiv && jetzt - link.ZuletztGehoert <= maximalesAlter)
            .Select(link => new
            {
                Link = link,
                Von = StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen),
                Nach = StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen)
            })
            .Where(eintrag =>
                !string.IsNullOrWhiteSpace(eintrag.Von)
                && !string.IsNullOrWhiteSpace(eintrag.Nach)
                && !eintrag.Von.Equals(eintrag.Nach, StringComparison.OrdinalIgnoreCase)
                && !eintrag.Von.Equals(eigenes, StringComparison.OrdinalIgnoreCase)
                && !eintrag.Nach.Equals(eigenes, StringComparison.OrdinalIgnoreCase))
            .GroupBy(
                eintrag => eintrag.Von + ">" + eintrag.Nach,
                StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe
                .OrderByDescending(eintrag => eintrag.Link.VertrauenProzent)
                .ThenByDescending(eintrag => eintrag.Link.SignalQualitaetProzent)
                .ThenBy(eintrag => eintrag.Link.PaketverlustProzent)
                .ThenBy(eintrag => eintrag.Link.LatenzMs)
                .First().Link)
            .OrderBy(
                link => StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen),
                StringComparer.OrdinalIgnoreCase)
            .ThenBy(
                link => StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen),
                StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // If everything fits into the budget, all candidates are returned and the sequence value
        // is ignored.
        if (kandidaten.Length <= linkBudget)
        {
            return kandidaten;
        }

        // Deterministische Rotation: je Sequenz ein anderes Fenster der Kandidaten senden.
        var fensterAnzahl = (int)Math.Ceiling(kandidaten.Length / (double)linkBudget);
        // Example: 5 candidates and a budget of 2 give 3 windows. Sequence 4 picks window 1, which
        // holds candidates 2 and 3. Sequence 2 picks window 2, which holds only candidate 4, so
        // the last window can be shorter than the budget.
        var fenster = Math.Abs(sequenz) % Math.Max(fensterAnzahl, 1);
        return kandidaten.Skip(fenster * linkBudget).Take(linkBudget).ToArray();
    }
}

/// <summary>Reines Entscheidungsziel einer diskutierten RNS-Mesh-Route.</summary>
public sealed record MeshRoute(
    string StartRufzeichen,
    string ZielRufzeichen,
    IReadOnlyList<string> Pfad,
    string NaechsterHop,
    int HopAnzahl,
    int GesamtLatenzMs,
    int SicherheitProzent,
    double Kosten,
    string Meldung);

/// <summary>Lokale, diskutierbare Erreichbarkeitsaussage einer fremden Station.</summary>
public sealed record MeshErreichbarkeit(
    string MelderRufzeichen,
    string ZielRufzeichen,
    string NaechsterHop,
    int HopAnzahl,
    int LatenzMs,
    int SicherheitProzent,
    DateTimeOffset GemeldetAm);
