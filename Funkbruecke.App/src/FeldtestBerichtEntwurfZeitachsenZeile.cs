/*
 * Wraps a stored report-draft timeline entry as a display row whose properties read the entry on
 * each access. ToString returns only time and summary.
 */
namespace Funkbruecke.App.ViewModels;

public sealed class FeldtestBerichtEntwurfZeitachsenZeile
{
    public FeldtestBerichtEntwurfZeitachsenZeile(
        Funkbruecke.Infrastructure.Speicher.FeldtestBerichtEntwurfZeitachsenEintrag eintrag)
    {
        Eintrag = eintrag;
    }

    public Funkbruecke.Infrastructure.Speicher.FeldtestBerichtEntwurfZeitachsenEintrag Eintrag
    {
        get;
    }

    /// <summary>
    /// Shown in local time and 24-hour form, like the archive rows.
    /// </summary>
    public string Zeitpunkt => Eintrag.GeaendertAm.ToLocalTime().ToString(
        "yyyy-MM-dd HH:mm:ss");

    public string Kurzfassung => Eintrag.Kurzfassung;

    public string Stationen => Eintrag.Notizen.BeteiligteStationen;

    /// <summary>
    /// Uses a fixed placeholder text when the entry carries no Feldteam data.
    /// </summary>
    public string Feldteam => Eintrag.Feldteam is { } team
        ? $"{team.Standort} · {team.Antenne} · {team.Testfreigabe}"
        : "Feldteamdaten offen";

    public string Anzeige => $"{Zeitpunkt} · {Kurzfassung}";

    public override string ToString() => Anzeige;
}
