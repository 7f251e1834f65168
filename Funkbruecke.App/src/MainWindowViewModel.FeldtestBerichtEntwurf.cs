/*
 * Exports the field test report, saves, resets and loads its draft, and keeps the draft timeline
 * and the archive list in step with the draft store. The bound note and field team fields are
 * compared with a remembered saved snapshot to flag unsaved changes. While code fills those fields
 * itself, _feldtestBerichtEntwurfWirdInternAktualisiert is raised so the change check returns
 * early. Each successful draft save goes through UebernehmeGespeichertenFeldtestBerichtEntwurf,
 * which resets the snapshot and reloads the timeline, and a timeline reload in turn reloads the
 * archive. Store failures are caught and shown in status texts rather than propagated.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using Avalonia;
using Avalonia.Controls;
using System;
using System.Text.Json;
using System.Linq;
using System.IO;
using System.Collections.Concurrent;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [RelayCommand]
    private async Task ExportiereFeldtestBerichtVorlage()
    {
        // The export awaits background work, so the command can be started again while a run is
        // pending; this flag turns a second start into a status message only.
        if (_feldtestBerichtExportLaeuft)
        {
            FeldtestBerichtStatus = "Feldtestbericht-Export läuft bereits im Hintergrund.";
            return;
        }

        // Raised before the try so that the finally block is the single place that lowers it
        // again, whether the export succeeds or throws.
        _feldtestBerichtExportLaeuft = true;

        try
        {
            FeldtestBerichtStatus = "Feldtestbericht wird vorbereitet.";
            // The overview and report are built here, from the current view model state, before
            // any await; only the file writes below are moved to the thread pool.
            var uebersicht = ErzeugeFeldtestExportUebersicht();
            var bericht = ErgaenzeFeldtestBerichtStartprotokoll(FunkbrueckeFeldtestExport.ErzeugeBerichtVorlage(
                uebersicht,
                ErzeugeFeldtestBerichtAnlagen(),
                ErzeugeFeldtestNotizen(),
                ErzeugeFeldteamNotizen(),
                ErzeugeMehrstationsBewertungen(),
                ErzeugeMeshNeustartPruefung(),
                ErzeugeFeldtestBetaStartmappenGegenpruefung()));
            // Notes and field team are read again for the draft save; nothing between the report
            // build and here changes the fields, so they match what went into the report.
            var notizen = ErzeugeFeldtestNotizen();
            var feldteam = ErzeugeFeldteamNotizen();
            FeldtestBerichtStatus = "Feldtestbericht und Exportübersicht werden im Hintergrund geschrieben.";

            // The three writes run in order on one pool thread; if one throws, the later ones are
            // skipped and the catch below reports the exception. The await has no ConfigureAwait,
            // so the property updates after it run on the captured context.
            var (exportDateien, berichtDateien, entwurf) = await Task.Run(() =>
            {
                var exportDateien = _feldtestExportSpeicher.Exportiere(uebersicht);
                var berichtDateien = _feldtestBerichtSpeicher.Exportiere(bericht);
                var entwurf = _feldtestBerichtEntwurfSpeicher.Speichere(notizen, feldteam);
                return (exportDateien, berichtDateien, entwurf);
            });

            LetzterFeldtestExport = $"CSV: {exportDateien.CsvPfad} · HTML: {exportDateien.HtmlPfad}";
            LetzterFeldtestBericht = $"MD: {berichtDateien.MarkdownPfad} · HTML: {berichtDateien.HtmlPfad}";
            // The draft written alongside the report becomes the new saved snapshot, which clears
            // the unsaved-changes flag and reloads the timeline.
            UebernehmeGespeichertenFeldtestBerichtEntwurf(entwurf, "gespeichert");
            UebernehmeFeldtestBerichtVorlage(bericht);
            FeldtestExportStatus = $"{uebersicht.Gesamtstatus}: {uebersicht.Kurzfassung} Nächster Schritt: {uebersicht.NaechsteAktion}";
            FuegeDiagnoseHinzu(
                "Feldtestbericht",
                "Export",
                $"Feldtestbericht gespeichert: {Path.GetFileName(berichtDateien.MarkdownPfad)} und {Path.GetFileName(berichtDateien.HtmlPfad)}.");
        }
        catch (Exception ex)
        {
            // On failure the previous report paths are replaced by the error text, so the view no
            // longer shows paths from an earlier export.
            LetzterFeldtestBericht = $"Feldtestbericht fehlgeschlagen: {ex.Message}";
            FeldtestBerichtStatus = $"Feldtestbericht-Export fehlgeschlagen: {ex.Message}";
            FuegeDiagnoseHinzu("Feldtestbericht", "Fehler", ex.Message);
        }
        finally
        {
            _feldtestBerichtExportLaeuft = false;
        }
    }

    [RelayCommand]
    private void SpeichereFeldtestBerichtEntwurf()
    {
        try
        {
            var notizen = ErzeugeFeldtestNotizen();
            var feldteam = ErzeugeFeldteamNotizen();
            // Speichere returns the stored draft including its timestamp, which becomes the
            // baseline for later change checks.
            var entwurf = _feldtestBerichtEntwurfSpeicher.Speichere(notizen, feldteam);
            UebernehmeGespeichertenFeldtestBerichtEntwurf(entwurf, "gespeichert");
            // A report template built earlier no longer matches the saved notes, so it is marked
            // outdated.
            MarkiereFeldtestBerichtVorlageVeraltet("Feldtestbericht-Entwurf gespeichert.");
        }
        catch (Exception ex)
        {
            FeldtestBerichtEntwurfStatus = $"Feldtestbericht-Entwurf nicht gespeichert: {ex.Message}";
        }
    }

    [RelayCommand]
    private void SetzeFeldtestBerichtEntwurfZurueck()
    {
        // The stored draft is deleted before any field is touched. If deletion throws, the
        // fields and snapshot stay as they were and only the status reports it.
        try
        {
            _feldtestBerichtEntwurfSpeicher.Loesche();
        }
        catch (Exception ex)
        {
            FeldtestBerichtEntwurfStatus = $"Feldtestbericht-Entwurf nicht zurückgesetzt: {ex.Message}";
            return;
        }
        // Suppresses the change check while the fields are set to defaults one by one, so no
        // intermediate mix of old and default values is judged.
        _feldtestBerichtEntwurfWirdInternAktualisiert = true;

        var standardNotizen = ErzeugeStandardFeldtestNotizen();
        var feldteamEingabe = ErzeugeStandardFeldteamNotizen();
        FeldtestBerichtBeobachtung = standardNotizen.Beobachtung;
        FeldtestBerichtUrsache = standardNotizen.Ursache;
        FeldtestBerichtMassnahme = standardNotizen.Massnahme;
        FeldtestBerichtErgebnis = standardNotizen.Ergebnis;
        FeldtestBerichtBeteiligteStationen = standardNotizen.BeteiligteStationen;

        FeldteamTeilnehmerBestaetigung = feldteamEingabe.TeilnehmerBestaetigung;
        FeldteamStandort = feldteamEingabe.Standort;
        FeldteamAntenne = feldteamEingabe.Antenne;
        FeldteamTestfreigabe = feldteamEingabe.Testfreigabe;

        _feldtestBerichtEntwurfWirdInternAktualisiert = false;
        // With the snapshot and timestamp cleared, a later change check that finds no difference
        // reports the draft as not yet saved, as it does after a start with no stored draft.
        _gespeicherteFeldtestBerichtEntwurfNotizen = null;
        _gespeicherteFeldtestBerichtEntwurfFeldteam = null;
        _gespeicherterFeldtestBerichtEntwurfZeitpunkt = null;
        FeldtestBerichtEntwurfHatUngespeicherteAenderungen = false;
        FeldtestBerichtEntwurfStatus = "Feldtestbericht-Entwurf zurückgesetzt.";
        AktualisiereFeldtestBerichtEntwurfZeitachse();
        MarkiereFeldtestBerichtVorlageVeraltet("Feldtestbericht-Entwurf zurückgesetzt.");
    }

    private void LadeFeldtestBerichtEntwurfBeimStart()
    {
        try
        {
            // A null result means no draft is stored; the snapshot is then cleared exactly as
            // after a reset.
            var entwurf = _feldtestBerichtEntwurfSpeicher.Lade();

            if (entwurf is null)
            {
                _gespeicherteFeldtestBerichtEntwurfNotizen = null;
                _gespeicherteFeldtestBerichtEntwurfFeldteam = null;
                _gespeicherterFeldtestBerichtEntwurfZeitpunkt = null;
                FeldtestBerichtEntwurfHatUngespeicherteAenderungen = false;
                FeldtestBerichtEntwurfStatus = "Feldtestbericht-Entwurf: noch nicht gespeichert.";
                AktualisiereFeldtestBerichtEntwurfZeitachse();
                return;
            }

            _feldtestBerichtEntwurfWirdInternAktualisiert = true;
            FeldtestBerichtBeobachtung = entwurf.Notizen.Beobachtung;
            FeldtestBerichtUrsache = entwurf.Notizen.Ursache;
            FeldtestBerichtMassnahme = entwurf.Notizen.Massnahme;
            FeldtestBerichtErgebnis = entwurf.Notizen.Ergebnis;
            FeldtestBerichtBeteiligteStationen = entwurf.Notizen.BeteiligteStationen;

            // Drafts stored without field team data fall back to the default field team values, as
            // the timeline and archive paths below also do.
            var entwurfFeldteam = entwurf.Feldteam ?? ErzeugeStandardFeldteamNotizen();
            FeldteamTeilnehmerBestaetigung = entwurfFeldteam.TeilnehmerBestaetigung;
            FeldteamStandort = entwurfFeldteam.Standort;
            FeldteamAntenne = entwurfFeldteam.Antenne;
            FeldteamTestfreigabe = entwurfFeldteam.Testfreigabe;
            _feldtestBerichtEntwurfWirdInternAktualisiert = false;
            UebernehmeGespeichertenFeldtestBerichtEntwurf(entwurf, "geladen");
            AktualisiereFeldtestBerichtEntwurfZeitachse();
        }
        catch (Exception ex)
        {
            // Lowered here as well, so an exception thrown while the fields are filled does not
            // leave change tracking switched off.
            _feldtestBerichtEntwurfWirdInternAktualisiert = false;
            FeldtestBerichtEntwurfStatus = $"Feldtestbericht-Entwurf nicht geladen: {ex.Message}";
        }
    }

    [RelayCommand]
    private void AktualisiereFeldtestBerichtEntwurfZeitachse()
    {
        try
        {
            // The selected entry's timestamp is remembered before the list is cleared, because
            // clearing loses the selection.
            var ausgewaehlterZeitpunkt = AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag?.Eintrag.GeaendertAm;
            FeldtestBerichtEntwurfZeitachse.Clear();

            foreach (var eintrag in _feldtestBerichtEntwurfSpeicher.LadeZeitachse())
            {
                FeldtestBerichtEntwurfZeitachse.Add(new FeldtestBerichtEntwurfZeitachsenZeile(eintrag));
            }

            // Reselects the entry with the same GeaendertAm, else the first row. Example: the
            // selection is at 10:05 and the reload yields 10:10 and 10:05, so 10:05 stays
            // selected; if 10:05 has gone, 10:10 is chosen.
            AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag =
                FeldtestBerichtEntwurfZeitachse.FirstOrDefault(zeile => zeile.Eintrag.GeaendertAm == ausgewaehlterZeitpunkt)
                ?? FeldtestBerichtEntwurfZeitachse.FirstOrDefault();
            FeldtestBerichtEntwurfZeitachseStatus = FeldtestBerichtEntwurfZeitachse.Count == 0
                ? "Entwurfs-Zeitachse: noch keine Zwischenstände."
                : $"Entwurfs-Zeitachse: {FeldtestBerichtEntwurfZeitachse.Count} Zwischenstände, neuester zuerst.";
            // The archive is loaded from the same draft store, so it is reloaded whenever the
            // timeline is.
            AktualisiereFeldtestArchiv();
        }
        catch (Exception ex)
        {
            FeldtestBerichtEntwurfZeitachseStatus = $"Entwurfs-Zeitachse nicht geladen: {ex.Message}";
        }
    }

    [RelayCommand]
    private void UebernehmeFeldtestBerichtEntwurfAusZeitachse()
    {
        if (AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag is null)
        {
            FeldtestBerichtEntwurfZeitachseStatus = "Kein Zwischenstand ausgewählt.";
            return;
        }

        try
        {
            // The chosen snapshot is first put into the fields and then saved, so it becomes the
            // current draft and the new comparison baseline.
            var notizen = AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag.Eintrag.Notizen;
            var feldteam = AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag.Eintrag.Feldteam ?? ErzeugeStandardFeldteamNotizen();
            UebernehmeFeldtestBerichtEntwurfDaten(notizen, feldteam);
            var entwurf = _feldtestBerichtEntwurfSpeicher.Speichere(notizen, feldteam);
            UebernehmeGespeichertenFeldtestBerichtEntwurf(entwurf, "übernommen");
            MarkiereFeldtestBerichtVorlageVeraltet("Feldtestbericht-Zwischenstand übernommen.");
        }
        catch (Exception ex)
        {
            FeldtestBerichtEntwurfZeitachseStatus = $"Zwischenstand nicht übernommen: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ExportiereFeldtestBerichtEntwurfZeitachse()
    {
        try
        {
            // ExportiereZeitachse returns the paths of the JSON and HTML files it wrote, which are
            // shown in full and, in the status, as file names only.
            var dateien = _feldtestBerichtEntwurfSpeicher.ExportiereZeitachse();
            LetzterFeldtestBerichtEntwurfZeitachsenExport = $"JSON: {dateien.JsonPfad} · HTML: {dateien.HtmlPfad}";
            FeldtestBerichtEntwurfZeitachseStatus = $"Entwurfs-Zeitachse exportiert: {Path.GetFileName(dateien.JsonPfad)} und {Path.GetFileName(dateien.HtmlPfad)}.";
        }
        catch (Exception ex)
        {
            LetzterFeldtestBerichtEntwurfZeitachsenExport = $"Zeitachsen-Export fehlgeschlagen: {ex.Message}";
            FeldtestBerichtEntwurfZeitachseStatus = $"Entwurfs-Zeitachse nicht exportiert: {ex.Message}";
        }
    }

    [RelayCommand]
    private void BereinigeFeldtestBerichtEntwurfZeitachse()
    {
        try
        {
            // Only the timeline is deleted in the store; the current draft and its saved snapshot
            // are left untouched.
            _feldtestBerichtEntwurfSpeicher.LoescheZeitachse();
            FeldtestBerichtEntwurfZeitachse.Clear();
            // The list is now empty, so the selection is dropped instead of pointing at a removed
            // row.
            AusgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag = null;
            FeldtestBerichtEntwurfZeitachseStatus = "Entwurfs-Zeitachse bereinigt; aktueller Entwurf bleibt erhalten.";
            AktualisiereFeldtestArchiv();
        }
        catch (Exception ex)
        {
            FeldtestBerichtEntwurfZeitachseStatus = $"Entwurfs-Zeitachse nicht bereinigt: {ex.Message}";
        }
    }

    [RelayCommand]
    private void AktualisiereFeldtestArchiv()
    {
        try
        {
            var ausgewaehlterZeitpunkt = AusgewaehlterFeldtestArchivEintrag?.Eintrag.GeaendertAm;
            // Filter and sort order come from the bound properties, and the result reports back
            // the filter and sort used, which the status text below shows.
            var archiv = _feldtestBerichtEntwurfSpeicher.LadeArchiv(FeldtestArchivFilter, FeldtestArchivSortierung, 30);
            FeldtestArchivEintraege.Clear();

            foreach (var eintrag in archiv.Eintraege)
            {
                FeldtestArchivEintraege.Add(new FeldtestArchivZeile(eintrag));
            }

            // Same reselection rule as for the timeline: keep the row with the remembered
            // GeaendertAm, else take the first row.
            AusgewaehlterFeldtestArchivEintrag =
                FeldtestArchivEintraege.FirstOrDefault(zeile => zeile.Eintrag.GeaendertAm == ausgewaehlterZeitpunkt)
                ?? FeldtestArchivEintraege.FirstOrDefault();
            FeldtestArchivStatus = FeldtestArchivEintraege.Count == 0
                ? $"Feldtest-Archiv: keine Ereignisse für Filter {archiv.Filter}."
                : $"Feldtest-Archiv: {FeldtestArchivEintraege.Count} Ereignisse, Filter {archiv.Filter}, Sortierung {archiv.Sortierung}.";
        }
        catch (Exception ex)
        {
            FeldtestArchivStatus = $"Feldtest-Archiv nicht geladen: {ex.Message}";
        }
    }

    [RelayCommand]
    private void OeffneAusgewaehltenFeldtestArchivEintrag()
    {
        if (AusgewaehlterFeldtestArchivEintrag is null)
        {
            FeldtestArchivStatus = "Kein Archivereignis ausgewählt.";
            return;
        }

        try
        {
            var eintrag = AusgewaehlterFeldtestArchivEintrag.Eintrag;
            var feldteam = eintrag.Feldteam ?? ErzeugeStandardFeldteamNotizen();
            // The archived state is only put into the fields, not saved, so the saved snapshot
            // still refers to the last stored draft.
            UebernehmeFeldtestBerichtEntwurfDaten(eintrag.Notizen, feldteam);
            // Compares the opened state with that unchanged snapshot, so the unsaved-changes flag
            // is set whenever the archived notes differ from the last save.
            AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
            MarkiereFeldtestBerichtVorlageVeraltet("Feldtest-Archivstand geöffnet.");
            FeldtestArchivStatus = $"Archivstand geöffnet: {AusgewaehlterFeldtestArchivEintrag.Anzeige}. Zum dauerhaften Übernehmen Entwurf speichern.";
            // Overwrites the status set by the change check just above, to say that the opened
            // state is not yet stored.
            FeldtestBerichtEntwurfStatus = $"Archivstand geöffnet: {eintrag.GeaendertAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}; noch nicht neu gespeichert.";
        }
        catch (Exception ex)
        {
            FeldtestArchivStatus = $"Archivstand nicht geöffnet: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ExportiereFeldtestArchiv()
    {
        try
        {
            // The archive is loaded again with the current filter and sort rather than taken from
            // the displayed rows, so the export reflects the store at export time.
            var archiv = _feldtestBerichtEntwurfSpeicher.LadeArchiv(FeldtestArchivFilter, FeldtestArchivSortierung, 30);
            var dateien = _feldtestBerichtEntwurfSpeicher.ExportiereArchiv(archiv);
            LetzterFeldtestArchivExport = $"JSON: {dateien.JsonPfad} · HTML: {dateien.HtmlPfad}";
            FeldtestArchivStatus = $"Feldtest-Archiv exportiert: {Path.GetFileName(dateien.JsonPfad)} und {Path.GetFileName(dateien.HtmlPfad)}.";
            MarkiereFeldtestBerichtVorlageVeraltet("Feldtest-Archiv exportiert.");
            // The export overview takes the archive export into account, so it is refreshed
            // through the throttled update.
            AktualisiereFeldtestExportUebersichtGedrosselt();
        }
        catch (Exception ex)
        {
            LetzterFeldtestArchivExport = $"Feldtest-Archivexport fehlgeschlagen: {ex.Message}";
            FeldtestArchivStatus = $"Feldtest-Archiv nicht exportiert: {ex.Message}";
        }
    }

    /// <summary>
    /// Sets the comparison baseline for AktualisiereFeldtestBerichtEntwurfAenderungsstatus; every
    /// caller passes a draft just returned by the store.
    /// </summary>
    private void UebernehmeGespeichertenFeldtestBerichtEntwurf(FeldtestBerichtEntwurf entwurf, string aktion)
    {
        _gespeicherteFeldtestBerichtEntwurfNotizen = entwurf.Notizen;
        // A missing field team becomes the defaults, matching how the fields themselves are
        // filled, so a draft without field team data does not show up as changed.
        _gespeicherteFeldtestBerichtEntwurfFeldteam = entwurf.Feldteam ?? ErzeugeStandardFeldteamNotizen();
        _gespeicherterFeldtestBerichtEntwurfZeitpunkt = entwurf.GeaendertAm;
        FeldtestBerichtEntwurfHatUngespeicherteAenderungen = false;
        // "geladen" and "übernommen" show the draft timestamp; "gespeichert" and any other value
        // fall to the default branch, which shows the store's file path.
        FeldtestBerichtEntwurfStatus = aktion switch
        {
            "geladen" => $"Feldtestbericht-Entwurf geladen: {entwurf.GeaendertAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}",
            "übernommen" => $"Feldtestbericht-Entwurf aus Zwischenstand übernommen: {entwurf.GeaendertAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}",
            _ => $"Feldtestbericht-Entwurf gespeichert: {_feldtestBerichtEntwurfSpeicher.DateiPfad}"
        };
        // Reloading the timeline here covers save, load and takeover alike, since each of them may
        // change what the store lists.
        AktualisiereFeldtestBerichtEntwurfZeitachse();
    }

    private void AktualisiereFeldtestBerichtEntwurfAenderungsstatus()
    {
        // Skipped while code fills the fields, so that only complete states are compared.
        if (_feldtestBerichtEntwurfWirdInternAktualisiert)
        {
            return;
        }

        // Current, saved and default values are passed for both the notes and the field team; with
        // no saved snapshot the saved arguments are null.
        var hatAenderungen = FeldtestBerichtEntwurfAbgleich.HatUngespeicherteAenderungen(
            ErzeugeFeldtestNotizen(),
            _gespeicherteFeldtestBerichtEntwurfNotizen,
            ErzeugeStandardFeldtestNotizen(),
            ErzeugeFeldteamNotizen(),
            _gespeicherteFeldtestBerichtEntwurfFeldteam,
            ErzeugeStandardFeldteamNotizen());
        FeldtestBerichtEntwurfHatUngespeicherteAenderungen = hatAenderungen;

        if (!hatAenderungen)
        {
            // No changes gives "aktuell" with the saved timestamp, or "noch nicht gespeichert"
            // when no timestamp is held. Changes found give either the timestamp of the saved
            // draft or a note that nothing was saved yet, four texts in total.
            FeldtestBerichtEntwurfStatus = _gespeicherterFeldtestBerichtEntwurfZeitpunkt.HasValue
                ? $"Feldtestbericht-Entwurf aktuell: {_gespeicherterFeldtestBerichtEntwurfZeitpunkt.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}"
                : "Feldtestbericht-Entwurf: noch nicht gespeichert.";
            return;
        }

        FeldtestBerichtEntwurfStatus = _gespeicherterFeldtestBerichtEntwurfZeitpunkt.HasValue
            ? $"Ungespeicherte Änderungen seit gespeichertem Entwurf vom {_gespeicherterFeldtestBerichtEntwurfZeitpunkt.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}."
            : "Ungespeicherte Änderungen: Entwurf noch nicht gespeichert.";
    }

    private FunkbrueckeFeldtestBerichtVorlage ErzeugeFeldtestBerichtVorlage()
    {
        // Builds the same report as the export command, with the same arguments in the same order,
        // but writes no files.
        return ErgaenzeFeldtestBerichtStartprotokoll(FunkbrueckeFeldtestExport.ErzeugeBerichtVorlage(
            ErzeugeFeldtestExportUebersicht(),
            ErzeugeFeldtestBerichtAnlagen(),
            ErzeugeFeldtestNotizen(),
            ErzeugeFeldteamNotizen(),
            ErzeugeMehrstationsBewertungen(),
            ErzeugeMeshNeustartPruefung(),
            ErzeugeFeldtestBetaStartmappenGegenpruefung()));
    }
}
