/*
 * Display rows for a view model. The records carry strings that are already formatted, for the
 * narrowband comparison, profile, send-plan and operating-release tables. Two classes wrap core
 * definitions and build their display text each time it is read. These classes hold nothing beyond
 * what their constructors receive. Their ToString returns Anzeige, so a control that renders items
 * through ToString shows that label.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

[ExcludeFromCodeCoverage(Justification = "Reine Schmalband-Anzeigezeilen ohne Signalcode.")]
public sealed record Fb2SchmalbandZeile(
    string Stufe,
    string Kurz,
    string Name,
    string Breite,
    string Nutzrate,
    string Robustheit,
    string Rueckschaltung,
    string Empfehlung);

[ExcludeFromCodeCoverage(Justification = "Reine Schmalband-Anzeigezeilen ohne Signalcode.")]
public sealed record Fb2SchmalbandProfilZeile(
    string Profil,
    string Modulation,
    string Breite,
    string Synchronisation,
    string Fec,
    string Arq,
    string Airtime);

/// <summary>
/// Wraps one operating-profile definition. Profil, Anzeige and Hinweis are read from it on each
/// access and are never cached.
/// </summary>
public sealed class Fb2BetriebsprofilZeile
{
    public Fb2BetriebsprofilZeile(Fb2BetriebsprofilDefinition definition)
    {
        Definition = definition;
    }

    public Fb2BetriebsprofilDefinition Definition { get; }

    public Fb2Betriebsprofil Profil => Definition.Profil;

    /// <summary>
    /// With AnzeigeName "Schmal" and 2500 as maximum bandwidth, this yields "Schmal · max. 2500
    /// Hz".
    /// </summary>
    public string Anzeige => $"{Definition.AnzeigeName} · max. {Definition.MaximaleBandbreiteHz} Hz";

    public string Hinweis => Definition.Hinweis;

    public override string ToString() => Anzeige;
}

[ExcludeFromCodeCoverage(Justification = "Reine Anzeigezeile für den Laboraufruf.")]
public sealed record Fb2SendeplanZeile(
    string Typ,
    string Ziel,
    string Modus,
    string Bitrate,
    string Dauer,
    string Rueckfall);

/// <summary>
/// Pairs a mode with the profile it is judged against. The caller decides Erlaubt; it is not
/// computed here.
/// </summary>
public sealed class Fb2LaborModusZeile
{
    public Fb2LaborModusZeile(
        Fb2ModusDefinition definition,
        Fb2BetriebsprofilDefinition profilDefinition,
        bool erlaubt)
    {
        Definition = definition;
        ProfilDefinition = profilDefinition;
        Erlaubt = erlaubt;
    }

    public Fb2ModusDefinition Definition { get; }

    public Fb2BetriebsprofilDefinition ProfilDefinition { get; }

    public bool Erlaubt { get; }

    public Fb2UebertragungsModus Modus => Definition.Modus;

    /// <summary>
    /// Only the prefix depends on Erlaubt; both branches append the profile's short name.
    /// </summary>
    public string Status => Erlaubt
        ? $"erlaubt {ProfilDefinition.Kurzname}"
        : $"gesperrt {ProfilDefinition.Kurzname}";

    public string Anzeige => Definition.AnzeigeName + " · " + Status;

    /// <summary>
    /// With 300 bit/s and 500 Hz, this yields "300 bit/s · ca. 500 Hz".
    /// </summary>
    public string Details =>
        $"{Definition.RohbitrateBitProSekunde} bit/s · ca. {Definition.GeschaetzteBandbreiteHz} Hz";

    public override string ToString() => Anzeige;
}

[ExcludeFromCodeCoverage(Justification = "Reine Anzeigezeile für die Betriebsfreigabe.")]
public sealed record Fb2MvpBetriebsfreigabePunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Bewertung,
    string NaechsteAktion);
