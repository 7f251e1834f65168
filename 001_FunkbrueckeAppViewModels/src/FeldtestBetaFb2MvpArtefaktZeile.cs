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
    /// Used as list text; JsonPfad and Dateien are left out, so two entries can display
    /// identically.
    /// </summary>
    public override string ToString() => $"{ErstelltAm} · {Ereigniskennung} · {MvpModus} · {Pruefung}";
}
