/*
 * Turns feldtest beta results into FunkbrueckeFeldtestExportQuelle records for export. Most
 * methods call one Erzeuge… generator, flatten its Punkte, Schritte or Pruefpunkte into a single "
 * · "-joined text, and pass label, Status, Kurzfassung, that text and NaechsteAktion to the record
 * in that order. The startstatus method instead chains several generators whose results feed one
 * another. One method rebuilds the filtered list of open feldtest tasks and its status line from
 * the current filter flag.
 */
using System.Linq;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Builds the Folgefreigabe export. The detail text is the Freigabezeile, then " · ", then
    /// every point joined in list order.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgefreigabeExportQuelle()
    {
        var folgefreigabe = ErzeugeFeldtestBetaFeldversuchStartlaufFolgefreigabe();
        // The format "00" pads Nummer to two digits, so point 3 becomes "03" and the entries sort
        // as text. If Punkte is empty, string.Join returns an empty string and the detail ends in
        // a trailing " · ".
        var punkte = string.Join(" · ", folgefreigabe.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Entscheidung}"));

        // The arguments are positional: label, status, summary, detail and next action. Every
        // export method in this class keeps that order, so swapping two string arguments would
        // compile but mislabel the export.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.65-Feldversuch-Startlauf-Folgefreigabe",
            folgefreigabe.Status,
            folgefreigabe.Kurzfassung,
            $"{folgefreigabe.Freigabezeile} · {punkte}",
            folgefreigabe.NaechsteAktion);
    }

    /// <summary>
    /// Has the same shape as the Folgefreigabe export. Only the per-point rule field (Startregel)
    /// and the lead line (Startauftragszeile) differ.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufStartauftragExportQuelle()
    {
        var folgelaufStartauftrag = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag();
        var punkte = string.Join(" · ", folgelaufStartauftrag.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Startregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.66-Feldversuch-Startlauf-Folgelauf-Startauftrag",
            folgelaufStartauftrag.Status,
            folgelaufStartauftrag.Kurzfassung,
            $"{folgelaufStartauftrag.Startauftragszeile} · {punkte}",
            folgelaufStartauftrag.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufHorchfensterbelegExportQuelle()
    {
        var horchfensterbeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg();
        var punkte = string.Join(" · ", horchfensterbeleg.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Horchregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.67-Feldversuch-Startlauf-Folgelauf-Horchfensterbeleg",
            horchfensterbeleg.Status,
            horchfensterbeleg.Kurzfassung,
            $"{horchfensterbeleg.Belegzeile} · {punkte}",
            horchfensterbeleg.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufSendefreigabeExportQuelle()
    {
        var sendefreigabe = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe();
        var punkte = string.Join(" · ", sendefreigabe.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Freigaberegel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.68-Feldversuch-Startlauf-Folgelauf-Sendefreigabe",
            sendefreigabe.Status,
            sendefreigabe.Kurzfassung,
            $"{sendefreigabe.Freigabezeile} · {punkte}",
            sendefreigabe.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufSendebelegExportQuelle()
    {
        var sendebeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg();
        var punkte = string.Join(" · ", sendebeleg.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Belegregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.69-Feldversuch-Startlauf-Folgelauf-Sendebeleg",
            sendebeleg.Status,
            sendebeleg.Kurzfassung,
            $"{sendebeleg.Belegzeile} · {punkte}",
            sendebeleg.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufNachlaufbelegExportQuelle()
    {
        var nachlaufbeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg();
        var punkte = string.Join(" · ", nachlaufbeleg.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Nachlaufregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.70-Feldversuch-Startlauf-Folgelauf-Nachlaufbeleg",
            nachlaufbeleg.Status,
            nachlaufbeleg.Kurzfassung,
            $"{nachlaufbeleg.Nachlaufzeile} · {punkte}",
            nachlaufbeleg.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungExportQuelle()
    {
        var abschlussentscheidung = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung();
        var punkte = string.Join(" · ", abschlussentscheidung.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Entscheidungsregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.71-Feldversuch-Startlauf-Folgelauf-Abschlussentscheidung",
            abschlussentscheidung.Status,
            abschlussentscheidung.Kurzfassung,
            $"{abschlussentscheidung.Entscheidungszeile} · {punkte}",
            abschlussentscheidung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitExportQuelle()
    {
        var abschlussnacharbeit = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit();
        // This is the only point format here that also prints Marker, placed between Status and
        // the rule text.
        var punkte = string.Join(" · ", abschlussnacharbeit.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, Marker {punkt.Marker}, {punkt.Nacharbeitsregel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.72-Feldversuch-Startlauf-Folgelauf-Abschlussnacharbeit",
            abschlussnacharbeit.Status,
            abschlussnacharbeit.Kurzfassung,
            $"{abschlussnacharbeit.Nacharbeitszeile} · {punkte}",
            abschlussnacharbeit.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartstatusExportQuelle()
    {
        // The tuple is deconstructed by position, so the discards and names must match the
        // generator's element order. Only funkPruefung and the last six elements are used.
        var (_, funkPruefung, _, _, _, testmodus, startpaket, checkliste, releasecheck, durchlauf, organisation) = ErzeugeFeldtestBetaLage();
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        // The probelauf is derived from technischeStartfreigabe, so it must be built after it. The
        // same probelauf instance is then handed to the feldtestdaten, the mappe and the
        // startstatus.
        var vorstartProbelauf = ErzeugeFeldtestBetaTechnikVorstartProbelauf(technischeStartfreigabe);
        // The argument order follows the ErzeugeOffeneFeldtestdaten signature and differs from the
        // order used for ErzeugeStartmappe below.
        var feldtestdaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
            startpaket,
            checkliste,
            funkPruefung,
            releasecheck,
            testmodus,
            durchlauf,
            vorstartProbelauf,
            ErzeugeFeldtestoffenVorpruefung());
        // The mappe also receives the current FeldtestBerichtStatus property and the export paths,
        // so the startstatus reflects UI state at the moment of the call.
        var mappe = FunkbrueckeFeldtestBeta.ErzeugeStartmappe(
            startpaket,
            checkliste,
            durchlauf,
            organisation,
            releasecheck,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade(),
            technischeStartfreigabe,
            vorstartProbelauf,
            ErzeugeProtokollEinfrierNachweis(),
            ErzeugeFeldtestoffenVorpruefung());
        // The startstatus needs both mappe and feldtestdaten, so it has to come last. Its
        // Hauptgruende becomes the detail text unchanged.
        var startstatus = FunkbrueckeFeldtestBeta.ErzeugeKompaktenStartstatus(mappe, durchlauf, organisation, releasecheck, feldtestdaten, vorstartProbelauf);

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Startstatus",
            startstatus.Status,
            startstatus.Kurzfassung,
            startstatus.Hauptgruende,
            startstatus.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaOffeneFeldtestdatenExportQuelle()
    {
        var offeneFeldtestdaten = ErzeugeFeldtestBetaOffeneFeldtestdaten();
        // Takes at most the first five tasks that IstFeldtestFokusAufgabe accepts, in list order.
        // Later matches are dropped without any count.
        var fokusAufgaben = offeneFeldtestdaten.Aufgaben
            .Where(IstFeldtestFokusAufgabe)
            .Take(5)
            .ToArray();
        // If no task qualifies, a fixed sentence replaces the joined list, so the export never
        // shows a bare "Fokus: ".
        var fokus = fokusAufgaben.Length == 0
            ? "Fokus: keine blockierenden oder feldtestoffenen Aufgaben."
            : "Fokus: " + string.Join(" · ", fokusAufgaben.Select(
                aufgabe => $"{aufgabe.Kategorie}/{aufgabe.Station} {aufgabe.Phase}: {aufgabe.NaechsteAktion}"));
        // With zero tasks the fokus text is left out entirely. With tasks but no fokus match, the
        // text starts with the "keine blockierenden" sentence and then adds the Gesamtliste. The
        // Gesamtliste shows only the first eight tasks, so with 12 tasks, 4 are omitted and
        // nothing marks the cut.
        var liste = offeneFeldtestdaten.Aufgaben.Count == 0
            ? "Keine offenen Feldtestdaten."
            : fokus + " Gesamtliste: " + string.Join(" · ", offeneFeldtestdaten.Aufgaben.Take(8).Select(
                aufgabe => $"{aufgabe.Kategorie}/{aufgabe.Station} {aufgabe.Phase}: {aufgabe.Status}, {aufgabe.Prioritaetsbegruendung}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Offene Feldtestdaten",
            offeneFeldtestdaten.Status,
            offeneFeldtestdaten.Kurzfassung,
            liste,
            offeneFeldtestdaten.NaechsteAktion);
    }

    /// <summary>
    /// Rebuilds the visible task list from the full collection. Call it after
    /// FeldtestBetaOffeneFeldtestdaten or the NurBlockierende flag changes.
    /// </summary>
    private void AktualisiereFeldtestBetaOffeneFeldtestdatenFilter()
    {
        // The list is cleared and refilled in place rather than replaced. Any binding to this
        // collection instance therefore sees the new rows, and no stale rows remain.
        FeldtestBetaOffeneFeldtestdatenGefiltert.Clear();

        // With the flag set, only rows whose Status IstFeldtestSperre accepts are kept. Otherwise
        // every row passes, warnings included.
        var zeilen = FeldtestBetaOffeneFeldtestdatenNurBlockierende
            ? FeldtestBetaOffeneFeldtestdaten.Where(zeile => IstFeldtestSperre(zeile.Status))
            : FeldtestBetaOffeneFeldtestdaten;

        foreach (var zeile in zeilen)
        {
            FeldtestBetaOffeneFeldtestdatenGefiltert.Add(zeile);
        }

        // The hidden count is the full count minus the refilled count. For example, 10 tasks with
        // 3 blocking gives "3 blockierende Aufgabe(n) sichtbar, 7 nicht blockierende
        // ausgeblendet."
        FeldtestBetaOffeneFeldtestdatenFilterStatus = FeldtestBetaOffeneFeldtestdatenNurBlockierende
            ? $"{FeldtestBetaOffeneFeldtestdatenGefiltert.Count} blockierende Aufgabe(n) sichtbar, {FeldtestBetaOffeneFeldtestdaten.Count - FeldtestBetaOffeneFeldtestdatenGefiltert.Count} nicht blockierende ausgeblendet."
            : $"{FeldtestBetaOffeneFeldtestdatenGefiltert.Count} offene Aufgabe(n) sichtbar, inklusive Warnungen und Dokumentationspunkten.";
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaExportpaketPruefungExportQuelle()
    {
        var pruefung = ErzeugeFeldtestBetaExportpaketPruefung();
        // Each check point becomes "Datei: Status". The file names carry the detail, with no
        // numbering.
        var pruefpunkte = string.Join(" · ", pruefung.Pruefpunkte.Select(
            punkt => $"{punkt.Datei}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Exportpaket-Prüfer",
            pruefung.Status,
            pruefung.Kurzfassung,
            pruefpunkte,
            pruefung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaProbelaufExportQuelle()
    {
        var probelauf = ErzeugeFeldtestBetaProbelauf();
        // Steps use the same two-digit Nummer padding as the points above, but show only Phase and
        // Status and no rule text.
        var schritte = string.Join(" · ", probelauf.Schritte.Select(
            schritt => $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Probelauf",
            probelauf.Status,
            probelauf.Kurzfassung,
            schritte,
            probelauf.NaechsteAktion);
    }
}
