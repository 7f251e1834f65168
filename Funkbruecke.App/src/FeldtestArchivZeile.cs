/*
 * Wraps a stored field-test archive entry as a read-only display row. Each property reads and
 * formats the entry anew on every access. ToString returns the combined Anzeige line, so default
 * text rendering shows it.
 */
namespace Funkbruecke.App.ViewModels;

public sealed class FeldtestArchivZeile
{
    public FeldtestArchivZeile(
        Funkbruecke.Infrastructure.Speicher.FeldtestArchivEintrag eintrag)
    {
        Eintrag = eintrag;
    }

    public Funkbruecke.Infrastructure.Speicher.FeldtestArchivEintrag Eintrag
    {
        get;
    }

    /// <summary>
    /// Converts to local time before formatting, so the shown value follows the machine's time
    /// zone, in 24-hour form.
    /// </summary>
    public string Zeitpunkt => Eintrag.GeaendertAm.ToLocalTime().ToString(
        "yyyy-MM-dd HH:mm:ss");

    public string Quelle => Eintrag.Quelle;

    public string Status => Eintrag.Status;

    public string Kurzfassung => Eintrag.Kurzfassung;

    public string Stationen => Eintrag.Notizen.BeteiligteStationen;

    /// <summary>
    /// Shows a fixed placeholder text when the entry has no Feldteam data.
    /// </summary>
    public string Feldteam => Eintrag.Feldteam is { } team
        ? $"{team.Standort} · {team.Antenne} · {team.Testfreigabe}"
        : "Feldteamdaten offen";

    public string Detail =>
        $"{Eintrag.Notizen.Beobachtung} · {Eintrag.Notizen.Massnahme} · {Eintrag.Notizen.Ergebnis}";

    public string Anzeige =>
        $"{Zeitpunkt} · {Quelle} · {Status} · {Kurzfassung}";

    public override string ToString() => Anzeige;
}
