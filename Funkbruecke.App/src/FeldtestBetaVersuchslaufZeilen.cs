/*
 * Turns core Beta trial-run objects (follow-up checks, run-card steps, follow-up evidence items
 * and their start steps) into records holding only strings, so each object becomes one display
 * row. Every record can be built positionally or from its core object, whose members it copies in
 * declaration order.
 */
using System.IO.Compression;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaNachversuchZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtNachVersuch,
    string NaechsteAktion)
{
    /// <summary>
    /// Copies the five check fields unchanged; a null check object throws NullReferenceException as
    /// soon as its first member is read.
    /// </summary>
    public FeldtestBetaNachversuchZeile(FunkbrueckeBetaNachversuchPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.PflichtNachVersuch,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaVersuchslaufkarteZeile(
    string Nummer,
    string Phase,
    string Status,
    string Handgriff,
    string Pflichtnotiz,
    string Erfolgskriterium,
    string NaechsteAktion)
{
    /// <summary>
    /// The number is formatted with "00", so 7 becomes "07" while 12 stays "12"; numbers below 100
    /// thus all get two characters, and larger ones keep every digit.
    /// </summary>
    public FeldtestBetaVersuchslaufkarteZeile(FunkbrueckeBetaVersuchslaufkarteSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Phase,
            schritt.Status,
            schritt.Handgriff,
            schritt.Pflichtnotiz,
            schritt.Erfolgskriterium,
            schritt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaVersuchslaufkarteFolgebelegZeile(
    string Nummer,
    string Quelle,
    string Status,
    string Prioritaet,
    string FehlenderBeleg,
    string Belegziel,
    string ZielMehrstationsfall,
    string ZielEingabefeld,
    string Zielzeile,
    string NaechsteAktion)
{
    /// <summary>
    /// Besides copying the fields, this builds Zielzeile from the target case and input field, e.g.
    /// case "A" and field "B" give "Ziel: A · B".
    /// </summary>
    public FeldtestBetaVersuchslaufkarteFolgebelegZeile(FunkbrueckeBetaVersuchslaufkarteFolgebeleg beleg)
        : this(
            beleg.Nummer.ToString("00"),
            beleg.Quelle,
            beleg.Status,
            beleg.Prioritaet,
            beleg.FehlenderBeleg,
            beleg.Belegziel,
            beleg.ZielMehrstationsfall,
            beleg.ZielEingabefeld,
            $"Ziel: {beleg.ZielMehrstationsfall} · {beleg.ZielEingabefeld}",
            beleg.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaFolgebelegStartschrittZeile(
    string Nummer,
    string Prioritaet,
    string Quelle,
    string Ziel,
    string Art,
    string VorDemStart,
    string Nachweis,
    string NaechsteAktion)
{
    /// <summary>
    /// Pads the number the same way as the run-card row and passes the other seven fields through
    /// unchanged.
    /// </summary>
    public FeldtestBetaFolgebelegStartschrittZeile(FunkbrueckeBetaFolgebelegStartschritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Prioritaet,
            schritt.Quelle,
            schritt.Ziel,
            schritt.Art,
            schritt.VorDemStart,
            schritt.Nachweis,
            schritt.NaechsteAktion)
    {
    }
}
