namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFb2MvpArtefaktZeile(
    string Ereigniskennung,
    string ErstelltAm,
    string MvpModus,
    string Dateien,
    string Pruefung,
    string JsonPfad)
{
    /// <summary>
    /// Zeile aus einem Eintrag der Artefaktübersicht: Ortszeit, beide Dateinamen und die Prüfung
    /// aus Status und Kurzfassung.
    /// </summary>
    public FeldtestBetaFb2MvpArtefaktZeile(Funkbruecke.Infrastructure.Speicher.Fb2MvpArtefaktUebersichtEintrag eintrag)
        : this(
            eintrag.Ereigniskennung,
            eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
            eintrag.MvpModus,
            $"{Path.GetFileName(eintrag.JsonPfad)} · {Path.GetFileName(eintrag.WavPfad)}",
            $"{eintrag.Status}: {eintrag.Kurzfassung}",
            eintrag.JsonPfad)
    {
    }

    /// <summary>
    /// Used as list text; JsonPfad and Dateien are left out, so two entries can display
    /// identically.
    /// </summary>
    public override string ToString() => $"{ErstelltAm} · {Ereigniskennung} · {MvpModus} · {Pruefung}";
}
