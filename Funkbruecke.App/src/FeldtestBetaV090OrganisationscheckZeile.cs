/*
 * Defines five immutable view-model row records, each holding five strings, with a second
 * constructor that copies the same five values from a matching core object in the same order. A
 * view model can therefore turn core check points or entries into display rows one at a time
 * without mapping fields by hand. Equality between rows compares all five strings by value.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// The order of the primary parameters is also the order used by the generated deconstructor and by
/// the chaining constructor below.
/// </summary>
public sealed record FeldtestBetaV090OrganisationscheckZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtFuerV090,
    string NaechsteAktion)
{
    /// <summary>
    /// Declaring the property explicitly takes the place of the one the compiler would generate for
    /// the positional parameter, so its value comes only from this initializer; `with` expressions
    /// can still replace it.
    /// </summary>
    public string Bereich { get; init; } = Bereich;
    public string Status { get; init; } = Status;
    public string Befund { get; init; } = Befund;
    public string PflichtFuerV090 { get; init; } = PflichtFuerV090;
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    /// Chains to the primary constructor, copying each value once, so later changes to the source
    /// object do not show up in this row; a null argument throws when its members are read.
    /// </summary>
    public FeldtestBetaV090OrganisationscheckZeile(FunkbrueckeBetaV090OrganisationsPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.PflichtFuerV090,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaStartmappenZeile(
    string Bereich,
    string Status,
    string Inhalt,
    string Pflicht,
    string NaechsteAktion)
{
    public string Bereich { get; init; } = Bereich;
    public string Status { get; init; } = Status;
    public string Inhalt { get; init; } = Inhalt;
    public string Pflicht { get; init; } = Pflicht;
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    /// Passes `Inhalt` and `Pflicht` straight through, so this row's shape differs from the other
    /// rows only in those two names.
    /// </summary>
    public FeldtestBetaStartmappenZeile(FunkbrueckeBetaStartmappenEintrag eintrag)
        : this(
            eintrag.Bereich,
            eintrag.Status,
            eintrag.Inhalt,
            eintrag.Pflicht,
            eintrag.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaStartmappenGegenpruefungZeile(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion)
{
    public string Bereich { get; init; } = Bereich;
    public string Status { get; init; } = Status;
    public string Befund { get; init; } = Befund;
    public string Erwartung { get; init; } = Erwartung;
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    /// Copies `Erwartung` where the first record copies `PflichtFuerV090`; otherwise the mapping is
    /// the same.
    /// </summary>
    public FeldtestBetaStartmappenGegenpruefungZeile(FunkbrueckeBetaStartmappenGegenpruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.Erwartung,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaStartentscheidungZeile(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion)
{
    public string Bereich { get; init; } = Bereich;
    public string Status { get; init; } = Status;
    public string Befund { get; init; } = Befund;
    public string Erwartung { get; init; } = Erwartung;
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    /// Takes a start-decision point and keeps its five values unchanged, field for field.
    /// </summary>
    public FeldtestBetaStartentscheidungZeile(FunkbrueckeBetaStartentscheidungsPunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.Erwartung,
            pruefpunkt.NaechsteAktion)
    {
    }
}

/// <summary>
/// Unlike the other rows, the first column here is `Phase`, not `Bereich`.
/// </summary>
public sealed record FeldtestBetaFeldversuchDurchlaufZeile(
    string Phase,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion)
{
    public string Phase { get; init; } = Phase;
    public string Status { get; init; } = Status;
    public string Befund { get; init; } = Befund;
    public string Erwartung { get; init; } = Erwartung;
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    /// Copies `Phase` into the first column.
    /// </summary>
    public FeldtestBetaFeldversuchDurchlaufZeile(FunkbrueckeBetaFeldversuchDurchlaufPunkt punkt)
        : this(
            punkt.Phase,
            punkt.Status,
            punkt.Befund,
            punkt.Erwartung,
            punkt.NaechsteAktion)
    {
    }
}
