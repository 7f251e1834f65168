/*
 * Immutable row and selection types that hand preformatted strings to monitor views; the records
 * compare by value, while the two classes wrap a core profile or macro template and give the text
 * shown when they are formatted with ToString.
 */
using System;

namespace Funkbruecke.App.ViewModels;

public sealed record EmpfangenesFormularZeile(
    string Sequenz,
    string Von,
    string Name,
    string Kategorie,
    string Status,
    string Felder,
    string Nutzlast);

public sealed record DiagnoseZeile(string Bereich, string Status, string Meldung);

public sealed class ProfilAuswahlZeile
{
    public ProfilAuswahlZeile(
        string profilName,
        string dateiPfad,
        DateTimeOffset geaendertAm,
        global::Funkbruecke.Core.Kern.FunkbrueckeProfil profil)
    {
        ProfilName = profilName;
        DateiPfad = dateiPfad;
        GeaendertAm = geaendertAm;
        Profil = profil;
    }

    public string ProfilName { get; }

    public string DateiPfad { get; }

    public DateTimeOffset GeaendertAm { get; }

    public global::Funkbruecke.Core.Kern.FunkbrueckeProfil Profil { get; }

    /// <summary>
    /// Converts the stored change time to the machine's local zone before formatting, and the
    /// pattern keeps only minutes, so two saves within the same minute look alike.
    /// </summary>
    public string Anzeige => $"{ProfilName} · {GeaendertAm.ToLocalTime():yyyy-MM-dd HH:mm}";

    public override string ToString() => Anzeige;
}

public sealed class MakroZeile
{
    /// <summary>
    /// Name, Beschreibung and Text below forward to Vorlage on every read instead of holding their
    /// own values.
    /// </summary>
    public MakroZeile(global::Funkbruecke.Core.Kern.MakroVorlage vorlage) => Vorlage = vorlage;

    public global::Funkbruecke.Core.Kern.MakroVorlage Vorlage { get; }

    public string Name => Vorlage.Name;

    public string Beschreibung => Vorlage.Beschreibung;

    public string Text => Vorlage.Text;

    public override string ToString() => Name;
}

public sealed record CatMonitorZeile(string Zeit, string Richtung, string Befehl, string Ergebnis);

public sealed record AudioMonitorZeile(string Zeit, string Richtung, string Aktion, string Ergebnis);

public sealed record PaketMonitorZeile(string Zeit, string Richtung, string Sequenz, string Status, string Beschreibung);

public sealed record Fb2ChatNutzdaten(string Text, string Status, bool IstTechnisch);
