/*
 * Drives the field-test panels of the main window's Protokoll side tab by clicking buttons by
 * their captions. Each panel is found by its title: Bereich matches the panel's heading, Klicke
 * and Liste search only inside that panel, and StarteHauptfenster hands back the window together
 * with its MainWindowViewModel. The export overview refresh fills the lists that several tests
 * then select from, so it runs before those selections. Some tests first lay down saved results,
 * drafts or artefacts in the shared data folder, before the window starts or before the relevant
 * refresh click. Most tests check an empty or blocked case first and then a filled one.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Funkbruecke.App.ViewModels;
using Funkbruecke.App.Views;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// The field-test jobs of the side tab Protokoll, run through the buttons of its panels as a
/// user would, on the main window that App builds.
/// </summary>
public class FeldtestTests
{
    /// <summary>
    /// This is the folder the window reads from, so files written here by the storage classes
    /// become visible to it.
    /// </summary>
    private static string DatenOrdner => Path.Combine(TestAnwendung.DatenOrdner, "FunkBruecke");

    /// <summary>
    /// Shows the main window and waits until its start load has finished, because the field-test
    /// refreshes refuse to run while it is going on.
    /// </summary>
    private static (MainWindow Fenster, MainWindowViewModel AnsichtModell) StarteHauptfenster()
    {
        var hauptfenster = StarteHauptfensterBereit();
        // The cast assumes the window's data context is a MainWindowViewModel, and it throws if it
        // is not.
        return (hauptfenster, (MainWindowViewModel)hauptfenster.DataContext!);
    }

    /// <summary>
    /// A match is a Border whose child is a StackPanel with a TextBlock first, and that TextBlock's
    /// text must equal kopf exactly. The list pattern needs at least one child and tests only the
    /// first. First returns the earliest match in the logical tree and throws if no panel has that
    /// title.
    /// </summary>
    private static Border Bereich(Window fenster, string kopf) =>
        fenster.GetLogicalDescendants().OfType<Border>().First(bereich => bereich.Child is StackPanel { Children: [TextBlock titel, ..] } && titel.Text == kopf);

    /// <summary>
    /// Restricting the search to the panel keeps a button with the same caption elsewhere in the
    /// window from being clicked.
    /// </summary>
    private static void Klicke(Border bereich, string beschriftung)
    {
        // The class's own Klicke methods hide the statically imported one, so an unqualified call
        // would not find the overload that takes a Button.
        Bedienung.Klicke(Knopf(bereich, beschriftung));
    }

    /// <summary>
    /// The list is found by its Name, and First throws if the panel has no ListBox with that name.
    /// </summary>
    private static ListBox Liste(Border bereich, string name) =>
        bereich.GetLogicalDescendants().OfType<ListBox>().First(liste => liste.Name == name);

    /// <summary>
    /// Several tests use this click as the common refresh that fills the lists of other panels.
    /// </summary>
    private static void AktualisiereExportuebersicht(Window fenster) =>
        Klicke(Bereich(fenster, "Feldtestbericht-Vorlage und Exportübersicht"), "Exportübersicht aktualisieren");

    /// <summary>Two saved multi-station results with open required fields, as a field day leaves them.</summary>
    private static void SchreibeMehrstationsErgebnisse()
    {
        // Both results have the last flag set to false, and the second also carries evidence and a
        // deviation text.
        new FeldtestMehrstationsErgebnisSpeicher(DatenOrdner).Speichere(
        [
            new FunkbrueckeMehrstationsFeldtestErgebnis(1, "Paket-ID 4711 ACK von DN0XYZ", "", "", false),
            new FunkbrueckeMehrstationsFeldtestErgebnis(2, "Paket-ID 4712 NACK", "Screenshot", "Timeout", false)
        ]);
    }

    [AvaloniaFact]
    public void Mehrstations_Ergebnis_braucht_Testfall_und_Startfreigabe()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "Mehrstations-Ergebnis und Funkarbeitspunkt");
        // The selection is cleared so that the empty case is tested whatever the start left
        // selected.
        ansichtModell.AusgewaehlterFeldtestMehrstationsFall = null;

        Klicke(bereich, "Mehrstations-Ergebnis übernehmen");
        Assert.Equal("Kein Mehrstations-Testfall ausgewählt.", ansichtModell.FeldtestMehrstationsStatus);

        // The refresh lists the test cases on demand and computes the next radio work point.
        AktualisiereExportuebersicht(fenster);
        // At least two cases are required because index 1 is selected next; the data folder may
        // hold more.
        Assert.True(ansichtModell.FeldtestMehrstationsTestfaelle.Count >= 2);
        ansichtModell.AusgewaehlterFeldtestMehrstationsFall = ansichtModell.FeldtestMehrstationsTestfaelle[1];
        ansichtModell.FeldtestMehrstationsBeobachtung = "Paket-ID 4713 ACK von DN0XYZ, Route DN1ABC -> DN0XYZ, Codec FB2";
        ansichtModell.FeldtestMehrstationsNachweis = "Paket-ID 4713 im Paketmonitor";
        ansichtModell.FeldtestMehrstationsErfolgBestaetigt = true;
        // Both confirmations are set, so the only remaining blocker is the technical start, which
        // is not released.
        ansichtModell.FeldtestBetaStartprotokollBestaetigt = true;

        Klicke(bereich, "Mehrstations-Ergebnis übernehmen");
        // Without a released technical start the result is checked but not stored.
        Assert.StartsWith("Mehrstations-Ergebnis nicht gespeichert: ", ansichtModell.FeldtestMehrstationsSpeicherStatus);
        // The required-field lines list what kept the result from being saved.
        Assert.NotEmpty(ansichtModell.FeldtestMehrstationsPflichtfeldZeilen);

        // No stored multi-station result exists yet, so neither the work point nor its text block
        // can be offered.
        Klicke(bereich, "Nächsten Funkarbeitspunkt öffnen");
        Assert.Equal("Nächster Funkarbeitspunkt kann noch keinen Mehrstationsfall öffnen.", ansichtModell.FeldtestBetaNaechsterFunkarbeitspunktStatus);
        Klicke(bereich, "Textbaustein übernehmen");
        Assert.Equal("Übernahmehilfe: kein vorbereiteter Textbaustein verfügbar.", ansichtModell.FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus);

        // Setting the flag recomputes the filtered list straight away, with no click. A smaller
        // count means at least one open task is not blocking.
        ansichtModell.FeldtestBetaOffeneFeldtestdatenNurBlockierende = true;
        Assert.Contains("blockierende Aufgabe(n) sichtbar", ansichtModell.FeldtestBetaOffeneFeldtestdatenFilterStatus);
        Assert.True(ansichtModell.FeldtestBetaOffeneFeldtestdatenGefiltert.Count < ansichtModell.FeldtestBetaOffeneFeldtestdaten.Count);
    }

    [AvaloniaFact]
    public void Funkspur_Nacharbeit_setzt_Marker_in_die_Abweichung()
    {
        // This has to run before the window starts, because the stored results are loaded at
        // start.
        SchreibeMehrstationsErgebnisse();
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "Funkspur-Nacharbeit");
        // The selection is made on the ListBox, as a user would make it, so the binding carries it
        // into the view model.
        var liste = Liste(bereich, "FunkspurNacharbeitListe");

        // Clicking before any row is selected only reports that nothing is chosen.
        Klicke(bereich, "Nacharbeit auswählen");
        Assert.Equal("Keine Funkspur-Nacharbeit ausgewählt.", ansichtModell.FeldtestBetaFunkspurNacharbeitStatus);

        // The stored results were loaded at start; the refresh lists their open required fields.
        AktualisiereExportuebersicht(fenster);
        Assert.True(ansichtModell.FeldtestBetaFunkspurNacharbeiten.Count >= 2);
        var nacharbeit = ansichtModell.FeldtestBetaFunkspurNacharbeiten[0];
        liste.SelectedItem = nacharbeit;

        Klicke(bereich, "Nacharbeit auswählen");
        Assert.StartsWith("Nacharbeit ausgewählt: Fall " + nacharbeit.Nummer, ansichtModell.FeldtestBetaFunkspurNacharbeitStatus);
        // Choosing a follow-up item also selects the multi-station case it belongs to.
        Assert.Equal(nacharbeit.FallNummer, ansichtModell.AusgewaehlterFeldtestMehrstationsFall?.FallNummer);

        Klicke(bereich, "Akzeptieren");
        Klicke(bereich, "In Arbeit");
        Klicke(bereich, "Erledigt");
        // The three clicks each append their marker to the deviation text, and all three are still
        // present afterwards, so later markers do not replace earlier ones.
        Assert.Contains(nacharbeit.MarkerAkzeptiert, ansichtModell.FeldtestMehrstationsAbweichung);
        Assert.Contains(nacharbeit.MarkerInArbeit, ansichtModell.FeldtestMehrstationsAbweichung);
        Assert.Contains(nacharbeit.MarkerErledigt, ansichtModell.FeldtestMehrstationsAbweichung);

        Klicke(bereich, "Erledigt");
        // A marker already present in the text is not added a second time.
        Assert.Equal("Marker ist bereits eingetragen: " + nacharbeit.MarkerErledigt, ansichtModell.FeldtestBetaFunkspurNacharbeitStatus);
    }

    [AvaloniaFact]
    public void Live_Nachversuch_fuellt_die_Abhakliste_und_prueft_jeden_Punkt()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "Live-Nachversuch");
        // The refresh fills the checklist before the panel's buttons are used.
        AktualisiereExportuebersicht(fenster);

        Klicke(bereich, "Live-Rückführung in Erfassungsfelder übernehmen");
        Assert.Contains("Live-Rückführung nicht übernommen", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus);
        // The take-over is refused in this fresh state, but the checklist still holds at least two
        // points.
        Assert.True(ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste.Count >= 2);

        Klicke(bereich, "Nachversuchpunkt öffnen");
        // Nothing is selected in the checklist yet.
        Assert.Equal("Nachversuchpunkt öffnen: kein Punkt ausgewählt.", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus);

        var punkt = ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste[0];
        Liste(bereich, "NachversuchpunktListe").SelectedItem = punkt;
        // The first point is selected through its ListBox before it is opened.
        Klicke(bereich, "Nachversuchpunkt öffnen");
        Assert.StartsWith($"Nachversuchpunkt geöffnet: {punkt.Nummer} {punkt.Ziel}.", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus);
        Klicke(bereich, "Nachversuchpunkt erledigt");
        // Marking the point as done is reported as not done in this state.
        Assert.StartsWith($"Nachversuchpunkt nicht erledigt: {punkt.Nummer} {punkt.Ziel}.", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus);

        Klicke(bereich, "Live-Ergebnis speichern");
        Assert.Contains("Live-Ergebnis nicht gespeichert.", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus);
        Klicke(bereich, "Nachversuchauftrag neu prüfen");
        // Rechecking clears the manual ticks and recomputes the completion comparison.
        Assert.EndsWith("Manuelle Haken wurden zurückgesetzt und der Live-Abschlussabgleich wurde neu berechnet.", ansichtModell.FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus);
    }

    [AvaloniaFact]
    public void Berichtvorlage_und_Exportuebersicht_werden_aufgebaut_und_exportiert()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "Feldtestbericht-Vorlage und Exportübersicht");

        Klicke(bereich, "Vorlage prüfen");
        // Checking the template fills both its section list and its attachment list.
        Assert.NotEmpty(ansichtModell.FeldtestBerichtAbschnitte);
        Assert.NotEmpty(ansichtModell.FeldtestBerichtAnlagen);

        Klicke(bereich, "Exportübersicht aktualisieren");
        Assert.NotEmpty(ansichtModell.FeldtestExportQuellen);

        Klicke(bereich, "Exportübersicht exportieren");
        // The export finishes after the click returns, so the test waits until the status carries
        // the CSV prefix.
        WarteBis(() => ansichtModell.LetzterFeldtestExport.StartsWith("CSV: "));
        Klicke(bereich, "Feldtestbericht exportieren");
        WarteBis(() => ansichtModell.LetzterFeldtestBericht.StartsWith("MD: "));
        // The status is split at " · " and the first part loses its "MD: " prefix, leaving the
        // file path. For example, "MD: a.md · more" gives "a.md".
        var markdown = ansichtModell.LetzterFeldtestBericht.Split(" · ")[0]["MD: ".Length..];
        Assert.True(File.Exists(markdown));
        Assert.True(File.Exists(ansichtModell.LetzterFeldtestExport.Split(" · ")[0]["CSV: ".Length..]));
    }

    [AvaloniaFact]
    public void Berichtentwurf_wird_gespeichert_aus_der_Zeitachse_uebernommen_und_zurueckgesetzt()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "Feldtestbericht-Entwurf und Zeitachse");

        ansichtModell.FeldtestBerichtBeobachtung = "Erster Stand: DN0XYZ hört FB2 mit S7.";
        ansichtModell.FeldtestBerichtBeteiligteStationen = "DN1ABC/P, DN0XYZ";
        Klicke(bereich, "Entwurf speichern");
        Assert.StartsWith("Feldtestbericht-Entwurf gespeichert: ", ansichtModell.FeldtestBerichtEntwurfStatus);
        ansichtModell.FeldtestBerichtBeobachtung = "Zweiter Stand: Route über DN2DEF bestätigt.";
        Klicke(bereich, "Entwurf speichern");
        // Each save adds a timeline entry, so two saves give at least two.
        Assert.True(ansichtModell.FeldtestBerichtEntwurfZeitachse.Count >= 2);

        // The newest state comes first; the one before it is taken over again.
        ansichtModell.AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag = ansichtModell.FeldtestBerichtEntwurfZeitachse[1];
        // Index 1 is the older state, because the newest comes first.
        Klicke(bereich, "Zwischenstand übernehmen");
        Assert.Equal("Erster Stand: DN0XYZ hört FB2 mit S7.", ansichtModell.FeldtestBerichtBeobachtung);
        Assert.StartsWith("Feldtestbericht-Entwurf aus Zwischenstand übernommen: ", ansichtModell.FeldtestBerichtEntwurfStatus);

        Klicke(bereich, "Zeitachse exportieren");
        Assert.StartsWith("JSON: ", ansichtModell.LetzterFeldtestBerichtEntwurfZeitachsenExport);

        Klicke(bereich, "Entwurf zurücksetzen");
        Assert.Equal("Feldtestbericht-Entwurf zurückgesetzt.", ansichtModell.FeldtestBerichtEntwurfStatus);
        // Resetting clears the observation that was taken over.
        Assert.NotEqual("Erster Stand: DN0XYZ hört FB2 mit S7.", ansichtModell.FeldtestBerichtBeobachtung);

        Klicke(bereich, "Zeitachse bereinigen");
        // Cleaning up empties the timeline, so no entry is left to take over.
        Assert.Empty(ansichtModell.FeldtestBerichtEntwurfZeitachse);
        Klicke(bereich, "Zwischenstand übernehmen");
        Assert.Equal("Kein Zwischenstand ausgewählt.", ansichtModell.FeldtestBerichtEntwurfZeitachseStatus);
    }

    [AvaloniaFact]
    public void Feldtest_Archiv_oeffnet_einen_Stand_und_exportiert()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var entwurf = Bereich(fenster, "Feldtestbericht-Entwurf und Zeitachse");
        var bereich = Bereich(fenster, "Feldtest-Archiv");
        ansichtModell.FeldtestBerichtErgebnis = "Archivstand A";
        // Two drafts with different results are saved through the draft panel, and these are the
        // states the archive lists.
        Klicke(entwurf, "Entwurf speichern");
        ansichtModell.FeldtestBerichtErgebnis = "Archivstand B";
        Klicke(entwurf, "Entwurf speichern");

        // The first filter and sort options are set explicitly, so the listing does not depend on
        // what an earlier selection left.
        ansichtModell.FeldtestArchivFilter = ansichtModell.FeldtestArchivFilterOptionen[0];
        ansichtModell.FeldtestArchivSortierung = ansichtModell.FeldtestArchivSortierOptionen[0];
        Klicke(bereich, "Archiv aktualisieren");
        Assert.True(ansichtModell.FeldtestArchivEintraege.Count >= 2);

        // The entry is picked by its result text, not by position, because the sort order decides
        // positions.
        ansichtModell.AusgewaehlterFeldtestArchivEintrag = ansichtModell.FeldtestArchivEintraege
            .First(zeile => zeile.Eintrag.Notizen.Ergebnis == "Archivstand A");
        Klicke(bereich, "Archivstand öffnen");
        Assert.StartsWith("Archivstand geöffnet: ", ansichtModell.FeldtestArchivStatus);
        // Opening an archived state loads its result back into the report field.
        Assert.Equal("Archivstand A", ansichtModell.FeldtestBerichtErgebnis);

        Klicke(bereich, "Archiv exportieren");
        Assert.StartsWith("JSON: ", ansichtModell.LetzterFeldtestArchivExport);

        // With the selection cleared, opening only reports that nothing is selected.
        ansichtModell.AusgewaehlterFeldtestArchivEintrag = null;
        Klicke(bereich, "Archivstand öffnen");
        Assert.Equal("Kein Archivereignis ausgewählt.", ansichtModell.FeldtestArchivStatus);
    }

    [AvaloniaFact]
    public void Fb2_Mvp_Artefakte_werden_gelistet_und_geprueft()
    {
        var (fenster, ansichtModell) = StarteHauptfenster();
        var bereich = Bereich(fenster, "FB2-MVP-Artefakte");
        // The store writes into the same data folder the window reads, and its Ordner is passed
        // into each evidence record.
        var speicher = new Fb2MvpArtefaktSpeicher(DatenOrdner);
        foreach (var kennung in new[] { "RXLAB-0001", "RXLAB-0002" })
        {
            // Two artefacts are saved with the IDs RXLAB-0001 and RXLAB-0002, both stamped with
            // the current time.
            speicher.Speichere(
                new FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg(
                    "OK", true, true, true, true, true, kennung, speicher.Ordner,
                    kennung + ".json", kennung + ".wav", "FB2-MVP", 96_000, 0x1234, 0x2345, 0x3456, 4, 0,
                    "Artefakt bereit.", "Artefaktzeile " + kennung, "Artefakt prüfen.", []),
                DateTimeOffset.Now);
        }

        ansichtModell.AusgewaehltesFeldtestBetaFb2MvpArtefakt = null;
        Klicke(bereich, "Ausgewähltes Artefakt prüfen");
        // The check is refused while no artefact is selected.
        Assert.Equal("FB2-MVP-Artefaktprüfung nicht möglich: kein Artefakt ausgewählt.", ansichtModell.FeldtestBetaFb2MvpArtefaktWiederanalyseStatus);

        // The refresh lists the artefacts saved above, so at least two rows are expected.
        Klicke(bereich, "Artefakte aktualisieren");
        Assert.True(ansichtModell.FeldtestBetaFb2MvpArtefakte.Count >= 2);
        ansichtModell.AusgewaehltesFeldtestBetaFb2MvpArtefakt = ansichtModell.FeldtestBetaFb2MvpArtefakte
            .First(zeile => zeile.Ereigniskennung == "RXLAB-0002");
        Klicke(bereich, "Ausgewähltes Artefakt prüfen");
        // A check of the selected artefact produces check lines and a status that mentions its
        // check points.
        Assert.NotEmpty(ansichtModell.FeldtestBetaFb2MvpArtefaktPruefzeilen);
        Assert.Contains("Prüfpunkte", ansichtModell.FeldtestBetaFb2MvpArtefaktWiederanalyseStatus);
    }
}
