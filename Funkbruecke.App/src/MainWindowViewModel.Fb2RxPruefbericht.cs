/*
 * Turns narrowband receive results into display rows and status texts, writes receive test reports
 * and cause reports to disk, and replays a saved WAV recording through the receive chain. Saving
 * builds a protocol from the status held in _letzterFb2SchmalbandRundlaufStatus, checks its
 * checksum and passes it to the report store. Re-analysis loads a stored protocol and its audio,
 * rebuilds a status on the previous status's sample plan, and then replaces that shared field with
 * the rebuilt status. The rebuilt status drives the status texts, the measures list, the lab
 * overview and a comparison list of at most 12 entries, which is persisted after each re-analysis
 * and exported on demand. Failures end as a status text plus a diagnostic entry; the save command
 * catches every exception, the other commands only the types they list.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the measures collection from one chain event and writes the three summary texts
    /// derived from it. The collection is cleared first so that rows from an earlier event never
    /// mix with the new ones.
    /// </summary>
    private void AktualisiereFb2SchmalbandRxMassnahmen(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandRxKettenEreignis ereignis)
    {
        Fb2SchmalbandRxMassnahmen.Clear();

        foreach (Fb2SchmalbandRxKettenMassnahme massnahme in ereignis.Massnahmen)
        {
            // Priority is shown as "P" followed by the number, so priority 2 appears as "P2".
            Fb2SchmalbandRxMassnahmen.Add(new Fb2RxMassnahmeZeile(
                massnahme.Kurzname,
                massnahme.Status,
                $"P{massnahme.Prioritaet}",
                massnahme.Meldung,
                massnahme.NaechsteAktion));
        }

        // The three counts each test their own flag in a separate pass. They add up to the row
        // count only if every measure sets exactly one of the flags.
        int sperren = ereignis.Massnahmen.Count(massnahme => massnahme.IstSperre);
        int hinweise = ereignis.Massnahmen.Count(massnahme => massnahme.IstHinweis);
        int bereit = ereignis.Massnahmen.Count(massnahme => massnahme.IstBereit);
        Fb2SchmalbandRxMassnahmenStatus = $"FB2-Schmalband-RX-Maßnahmen {profil.Kurzname}: {sperren} Sperre(n), {hinweise} Hinweis(e), {bereit} Übergabe(n) bereit; nächste Aktion {ereignis.NaechsteAktion}";

        Fb2SchmalbandRxPruefbericht pruefbericht = ereignis.Pruefbericht;
        // X4 prints the checksum as at least four uppercase hex digits with leading zeros, so 255
        // shows as 00FF.
        Fb2SchmalbandRxPruefberichtStatus = $"FB2-Schmalband-RX-Prüfbericht {profil.Kurzname}: {pruefbericht.Gesamtstatus}, Haupt {pruefbericht.HauptStufe}/{pruefbericht.HauptStatus}, CRC {pruefbericht.BerichtPruefsumme:X4}.";
        Fb2SchmalbandRxPruefberichtDetails = $"{pruefbericht.Kurzbericht} Nächste Aktion: {pruefbericht.NaechsteAktion}";
    }

    /// <summary>
    /// The toolkit generates a command property from this method, which is how the view invokes it.
    /// </summary>
    [RelayCommand]
    private void SpeichereFb2RxPruefbericht()
    {
        // The field is read once into a local, so the null check and all later uses see the same
        // status object.
        Fb2SchmalbandRundlaufStatus? status = _letzterFb2SchmalbandRundlaufStatus;
        if (status is null)
        {
            Fb2SchmalbandRxPruefberichtSpeicherStatus = "FB2-RX-Prüfbericht kann noch nicht gespeichert werden: Es gibt noch keinen Schmalband-Rundlauf.";
            return;
        }

        try
        {
            (string aufnahmeQuelle, string aufnahmePfad, string aufnahmeStatus) = SpeichereFb2AudioAufnahmeWennMoeglich(status);
            string feldFrequenz = ErmittleFb2RxFeldFrequenz();
            string feldBetriebsart = ErmittleFb2RxFeldBetriebsart();
            // The timestamp is local time with its UTC offset. The field metadata go in as given,
            // apart from frequency and mode, which are resolved through fallbacks first.
            Fb2SchmalbandRxPruefberichtProtokoll protokoll = Fb2SchmalbandRxPruefberichtProtokollCodec.ErzeugeProtokoll(
                status.Profil,
                status.Sequenznummer,
                status.RxKettenEreignis,
                DateTimeOffset.Now,
                ErmittleSoftwareVersion(),
                EigenesRufzeichen,
                aufnahmeQuelle,
                aufnahmePfad,
                Fb2RxFeldGegenstation,
                Fb2RxFeldTestort,
                feldFrequenz,
                feldBetriebsart,
                Fb2RxFeldserienKennung);

            // The protocol checksum is verified before anything is written. A protocol that fails
            // the check is never handed to the store; the failure appears in both the status text
            // and the diagnostics.
            if (!Fb2SchmalbandRxPruefberichtProtokollCodec.PruefeProtokoll(protokoll))
            {
                Fb2SchmalbandRxPruefberichtSpeicherStatus = "FB2-RX-Prüfbericht wurde nicht gespeichert: Die Protokoll-Prüfsumme ist ungültig.";
                FuegeDiagnoseHinzu("FB2-RX", "Prüfbericht", Fb2SchmalbandRxPruefberichtSpeicherStatus);
                return;
            }

            Fb2RxPruefberichtDateien dateien = _fb2RxPruefberichtSpeicher.Speichere(protokoll);
            // Feldmetadaten may be null, and in that case the text reads "nicht gesetzt" instead
            // of a series identifier.
            Fb2SchmalbandRxPruefberichtSpeicherStatus =
                $"FB2-RX-Prüfbericht gespeichert: {Path.GetFileName(dateien.JsonPfad)} · {Path.GetFileName(dateien.HtmlPfad)} · Feldserie {protokoll.Feldmetadaten?.FeldserienKennung ?? "nicht gesetzt"} · Audio {aufnahmeStatus}";
            FuegeDiagnoseHinzu("FB2-RX", "Prüfbericht", $"FB2-RX-Prüfbericht gespeichert: {Path.GetFileName(dateien.JsonPfad)} und {Path.GetFileName(dateien.HtmlPfad)}; Feldserie {protokoll.Feldmetadaten?.FeldserienKennung ?? "nicht gesetzt"}; Audio {aufnahmeStatus}.");
            // Reloads the report list so the newly written report appears in it.
            AktualisiereFb2RxPruefberichtListe("FB2-RX-Prüfbericht gespeichert und Liste aktualisiert.");
        }
        catch (Exception ausnahme)
        {
            // This catch takes any exception, including one from saving the audio, and ends the
            // whole save without writing a report.
            Fb2SchmalbandRxPruefberichtSpeicherStatus = $"FB2-RX-Prüfbericht konnte nicht gespeichert werden: {ausnahme.Message}";
            FuegeDiagnoseHinzu("FB2-RX", "Fehler", Fb2SchmalbandRxPruefberichtSpeicherStatus);
        }
    }

    /// <summary>
    /// Uses the field entry first, then the displayed frequency, then the raw input text. The input
    /// text is returned untrimmed, and even when blank.
    /// </summary>
    private string ErmittleFb2RxFeldFrequenz()
        => NormalisiereFb2RxFeldtext(Fb2RxFeldFrequenz, FrequenzAnzeige, FrequenzEingabe);

    private string ErmittleFb2RxFeldBetriebsart()
        => NormalisiereFb2RxFeldtext(Fb2RxFeldBetriebsart, BetriebsartAnzeige, "unbekannt");

    /// <summary>
    /// Returns the trimmed value unless it is empty, whitespace or "unbekannt" in any letter case.
    /// Otherwise it returns the trimmed fallback when that is not blank, and the last fallback as
    /// it stands. Example: wert "  Unbekannt " with ersatz " 7.040 MHz " gives "7.040 MHz". Only
    /// wert is tested against "unbekannt", so a fallback reading "unbekannt" is still accepted.
    /// </summary>
    private static string NormalisiereFb2RxFeldtext(string wert, string ersatz, string letzterErsatz)
    {
        if (!string.IsNullOrWhiteSpace(wert) &&
            !string.Equals(wert.Trim(), "unbekannt", StringComparison.OrdinalIgnoreCase))
        {
            return wert.Trim();
        }

        if (!string.IsNullOrWhiteSpace(ersatz))
        {
            return ersatz.Trim();
        }

        return letzterErsatz;
    }
    /// <summary>
    /// Only reloads the stored report list and sets the given message; no state of its own is
    /// involved.
    /// </summary>
    [RelayCommand]
    private void LadeFb2RxPruefberichte()
    {
        AktualisiereFb2RxPruefberichtListe("Gespeicherte FB2-RX-Prüfberichte aktualisiert.");
    }

    [RelayCommand]
    private void ExportiereFb2RxWavWiederanalyseVergleich()
    {
        try
        {
            // The comparison is built from the in-memory entry list, which holds the most recent
            // re-analysis results.
            Fb2SchmalbandRxWavWiederanalyseVergleich vergleich =
                Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeVergleich(
                    _fb2RxWavWiederanalyseVergleichEintraege);
            // The decision is based on a history that combines the report references with the
            // comparison entries. Both calls pass 12, the same cap that
            // AktualisiereFb2RxWavWiederanalyseVergleich keeps on the entry list.
            Fb2SchmalbandRxWavRxEntscheidung entscheidung =
                Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeRxEntscheidung(
                    Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugePruefberichtHistorie(
                        _fb2RxWavPruefberichtReferenzen,
                        _fb2RxWavWiederanalyseVergleichEintraege,
                        12),
                    12);
            Fb2RxWavWiederanalyseVergleichExportDateien exportDateien = _fb2RxWavWiederanalyseVergleichSpeicher.Exportiere(
                _fb2RxWavWiederanalyseVergleichEintraege,
                entscheidung);
            // The decision files are optional. If either path is null, the status names no
            // decision file at all, even when the other path is set.
            string entscheidungsDateien = exportDateien.EntscheidungCsvPfad is null || exportDateien.EntscheidungHtmlPfad is null
                ? "keine Entscheidungsdateien"
                : $"Entscheidung CSV {Path.GetFileName(exportDateien.EntscheidungCsvPfad)}, HTML {Path.GetFileName(exportDateien.EntscheidungHtmlPfad)}";
            Fb2RxWavWiederanalyseVergleichStatus =
                $"FB2-RX-WAV-Vergleich exportiert: {vergleich.Anzahl} Eintrag/Einträge, CSV {Path.GetFileName(exportDateien.CsvPfad)}, HTML {Path.GetFileName(exportDateien.HtmlPfad)}, {entscheidungsDateien}, CRC {vergleich.VergleichPruefsumme:X4}.";
            Fb2RxWavRxEntscheidungStatus =
                $"FB2-RX-WAV-Entscheidung exportiert: {entscheidung.Gesamtstatus} CRC {entscheidung.EntscheidungsPruefsumme:X4}.";
            FuegeDiagnoseHinzu(
                "FB2-RX",
                "WAV-Vergleich-Export",
                $"Export gespeichert: {Path.GetFileName(exportDateien.CsvPfad)}, {Path.GetFileName(exportDateien.HtmlPfad)} und {entscheidungsDateien}.");
        }
        catch (Exception ausnahme) when (
            ausnahme is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only I/O, access and invalid-operation errors are caught here; any other exception
            // leaves the command unhandled.
            Fb2RxWavWiederanalyseVergleichStatus =
                $"FB2-RX-WAV-Vergleich exportieren fehlgeschlagen: {ausnahme.Message}";
            FuegeDiagnoseHinzu("FB2-RX", "WAV-Vergleich-Export", Fb2RxWavWiederanalyseVergleichStatus);
        }
    }

    [RelayCommand]
    private void OeffneFb2RxWavRxFeldserienUrsache()
    {
        // Picks the row in three steps: the current selection, else the first row whose field-data
        // warning contains "gemischt" in any letter case, else the first row. The result is null
        // only when the list is empty.
        Fb2RxWavRxFeldserienBilanzZeile? bilanzZeile = AusgewaehlteFb2RxWavRxFeldserienBilanz
            ?? Fb2RxWavRxFeldserienBilanzen.FirstOrDefault(zeile =>
                zeile.FelddatenWarnung.Contains("gemischt", StringComparison.OrdinalIgnoreCase))
            ?? Fb2RxWavRxFeldserienBilanzen.FirstOrDefault();
        if (bilanzZeile is null)
        {
            Fb2RxWavRxFeldserienSprungStatus = "FB2-RX-Feldserienhilfe: keine sichtbare Feldserien-Bilanz zum Öffnen.";
            return;
        }

        // The chosen row is made the selection before its cause detail is filled, so selection and
        // detail always refer to the same row.
        AusgewaehlteFb2RxWavRxFeldserienBilanz = bilanzZeile;
        AktualisiereFb2RxWavRxFeldserienUrsachenDetail(bilanzZeile);
        // Prefers the row's own first affected protocol. When that is blank, the ID is derived
        // from the row's complete list of affected reports.
        string? protokollId = string.IsNullOrWhiteSpace(bilanzZeile.ErstesBetroffenesProtokoll)
            ? ErmittleErstesFb2RxBetroffenesProtokoll(bilanzZeile.BetroffenePruefberichteVollstaendig)
            : bilanzZeile.ErstesBetroffenesProtokoll;
        if (string.IsNullOrWhiteSpace(protokollId))
        {
            Fb2RxWavRxFeldserienSprungStatus =
                $"FB2-RX-Feldserienhilfe: Für {bilanzZeile.Feldserie} ist kein betroffener Prüfbericht verknüpft.";
            return;
        }

        // The marked ID is stored even when no matching report exists in the current list; that
        // case is reported in the status text below.
        _fb2RxWavMarkierteProtokollId = protokollId;
        // IDs are compared case-insensitively, the same way the comparison list matches protocol
        // IDs.
        Fb2RxPruefberichtZeile? prueflisteZeile = Fb2RxPruefberichte.FirstOrDefault(zeile =>
            string.Equals(zeile.ProtokollId, protokollId, StringComparison.OrdinalIgnoreCase));
        if (prueflisteZeile is not null)
        {
            AusgewaehlterFb2RxPruefbericht = prueflisteZeile;
        }

        // If the filter does not yet read "Auswahl", only the property is assigned and this method
        // does not refresh the display itself. If it already reads "Auswahl", the display is
        // refreshed here directly.
        if (!Fb2RxWavWiederanalyseVergleichFilter.Equals("Auswahl", StringComparison.OrdinalIgnoreCase))
        {
            Fb2RxWavWiederanalyseVergleichFilter = "Auswahl";
        }
        else
        {
            AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("Feldserienursache geöffnet");
        }
        // The report history is rebuilt on both filter paths.
        AktualisiereFb2RxWavPruefberichtHistorie();

        string sichtbarkeit = prueflisteZeile is null
            ? "Prüfbericht ist nicht mehr in der aktuellen Liste sichtbar"
            : "Prüfbericht, Historie und Entscheidung sind markiert";
        Fb2RxWavRxFeldserienSprungStatus =
            $"FB2-RX-Feldserienhilfe: {bilanzZeile.Feldserie} öffnet {protokollId}; {sichtbarkeit}.";
        FuegeDiagnoseHinzu("FB2-RX", "Feldserienhilfe", $"Ursache {bilanzZeile.Feldserie} auf {protokollId} geöffnet.");
    }

    [RelayCommand]
    private void ExportiereFb2RxWavRxFeldserienUrsache()
    {
        // Unlike opening a cause, exporting has no fallback: it needs an explicitly selected row.
        Fb2RxWavRxFeldserienBilanzZeile? zeile = AusgewaehlteFb2RxWavRxFeldserienBilanz;
        if (zeile is null)
        {
            Fb2RxWavRxFeldserienUrsachenExportStatus =
                "Feldserien-Ursachenbericht nicht exportiert: keine Bilanz ausgewählt.";
            return;
        }

        try
        {
            string ordner = Path.Combine(ErmittleDatenOrdner(), "fb2-rx-feldserien-ursachen");
            Directory.CreateDirectory(ordner);
            // The file name combines the cleaned series name, the row's Crc and a local timestamp
            // to the second, which keeps names of different rows and different seconds apart.
            string zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss");
            string dateiname = $"feldserie-{BereinigeDateiname(zeile.Feldserie)}-{zeile.Crc}-{zeitstempel}.txt";
            string pfad = Path.Combine(ordner, dateiname);
            // Encoding.UTF8 writes a byte order mark at the start of the file.
            File.WriteAllText(pfad, ErzeugeFb2RxWavRxFeldserienUrsachenBericht(zeile), Encoding.UTF8);
            Fb2RxWavRxFeldserienUrsachenExportStatus =
                $"Feldserien-Ursachenbericht exportiert: {Path.GetFileName(pfad)}.";
            FuegeDiagnoseHinzu("FB2-RX", "Feldserien-Export", $"Ursachenbericht gespeichert: {pfad}.");
        }
        catch (Exception ausnahme) when (
            ausnahme is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Argument errors are caught as well as I/O and access errors, so invalid path parts
            // also end up as status text.
            Fb2RxWavRxFeldserienUrsachenExportStatus =
                $"Feldserien-Ursachenbericht fehlgeschlagen: {ausnahme.Message}";
            FuegeDiagnoseHinzu("FB2-RX", "Feldserien-Export", Fb2RxWavRxFeldserienUrsachenExportStatus);
        }
    }

    [RelayCommand]
    private void ZeigeFb2RxPruefberichtDetails()
    {
        // Without a selected report only the list status changes, and no other state is touched.
        if (AusgewaehlterFb2RxPruefbericht is null)
        {
            Fb2RxPruefberichtListeStatus = "Kein gespeicherter FB2-RX-Prüfbericht ausgewählt.";
            return;
        }

        Fb2RxPruefberichtZeile zeile = AusgewaehlterFb2RxPruefbericht;
        // Runs before the status text is built, so any change it makes to
        // Fb2RxWavWiederanalyseVergleichAuswahlStatus shows up in the text below.
        AktualisiereFb2RxWavWiederanalyseAuswahlStatus(zeile);
        Fb2RxPruefberichtListeStatus =
            $"Auswahl {zeile.ProtokollId}: Feldserie {zeile.Feldserie}, JSON {Path.GetFileName(zeile.JsonPfad)}, HTML {Path.GetFileName(zeile.HtmlPfad)}, Audio {zeile.Audio}. {zeile.AudioPruefung} {Fb2RxWavWiederanalyseVergleichAuswahlStatus}";
    }

    [RelayCommand]
    private void WerteAusgewaehlteFb2RxWavErneutAus()
    {
        // The balance is cleared first, so every early return below leaves it in its waiting
        // state.
        LeereFb2RxWavWiederanalyseBilanz();
        if (AusgewaehlterFb2RxPruefbericht is null)
        {
            Fb2RxWavWiederanalyseStatus = "FB2-RX-WAV-Wiederanalyse nicht möglich: Kein Prüfbericht ausgewählt.";
            return;
        }

        // A previous round-trip status is required because its sample plan is reused to rebuild
        // the status from the recording.
        if (_letzterFb2SchmalbandRundlaufStatus is null)
        {
            Fb2RxWavWiederanalyseStatus =
                "FB2-RX-WAV-Wiederanalyse nicht möglich: Es gibt noch keine aktuelle SB-R-Laborreferenz.";
            return;
        }

        Fb2RxPruefberichtZeile zeile = AusgewaehlterFb2RxPruefbericht;
        try
        {
            // A null result means the JSON could not be read as a protocol; the re-analysis then
            // stops without any diagnostic entry.
            Fb2SchmalbandRxPruefberichtProtokoll? protokoll = _fb2RxPruefberichtSpeicher.LadeProtokoll(zeile.JsonPfad);
            if (protokoll is null)
            {
                Fb2RxWavWiederanalyseStatus =
                    "FB2-RX-WAV-Wiederanalyse nicht möglich: Das gespeicherte Prüfberichtprotokoll ist nicht lesbar.";
                return;
            }

            // The recording check decides whether re-analysis may go ahead. Its sample checksum is
            // later recorded in the re-analysis event.
            Fb2RxAudioAufnahmePruefung aufnahmePruefung = _fb2RxAudioAufnahmeSpeicher.Pruefe(protokoll.AudioAufnahmePfad);
            if (!aufnahmePruefung.KannErneutAusgewertetWerden)
            {
                Fb2RxWavWiederanalyseStatus = $"FB2-RX-WAV-Wiederanalyse nicht möglich: {aufnahmePruefung.Meldung}";
                return;
            }

            string quelle = $"SB-R-WAV-Wiederanalyse {protokoll.ProtokollId}";
            Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung = _fb2RxAudioAufnahmeSpeicher.LadeAufzeichnung(
                protokoll.AudioAufnahmePfad,
                quelle);
            // The candidate source is built from the recording's sample count and sample rate,
            // with the input always marked active.
            Fb2SchmalbandAudioRxKandidatenQuelle kandidatenQuelle = Fb2SchmalbandAudioRxKandidatenQuelleCodec.ErzeugeQuelle(
                aufzeichnung.SampleAnzahl,
                aufzeichnung.AbtastrateHz,
                eingangAktiv: true,
                quelle);
            // The previous status supplies only the sample plan; everything else comes from the
            // reloaded recording.
            Fb2SchmalbandRundlaufStatus rekonstruierterStatus = Fb2SchmalbandRundlauf.ErzeugeStatus(
                _letzterFb2SchmalbandRundlaufStatus.SamplePlan,
                kandidatenQuelle,
                aufzeichnung);
            // The shared field is replaced before the event is built. A later save command or
            // re-analysis therefore works from the rebuilt status, and this holds even if the
            // steps below throw.
            _letzterFb2SchmalbandRundlaufStatus = rekonstruierterStatus;

            Fb2SchmalbandRxWavWiederanalyseEreignis wiederanalyseEreignis =
                Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeEreignis(
                    protokoll,
                    rekonstruierterStatus,
                    aufnahmePruefung.SamplePruefsumme);
            AktualisiereFb2RxWavWiederanalyse(rekonstruierterStatus, zeile, protokoll, wiederanalyseEreignis);
        }
        catch (Exception ausnahme) when (
            ausnahme is InvalidOperationException or IOException or UnauthorizedAccessException or ArgumentException or FormatException)
        {
            // Only the listed exception types are caught; the status text and the diagnostic entry
            // carry the exception message.
            Fb2RxWavWiederanalyseStatus = $"FB2-RX-WAV-Wiederanalyse fehlgeschlagen: {ausnahme.Message}";
            FuegeDiagnoseHinzu("FB2-RX", "WAV-Wiederanalyse", Fb2RxWavWiederanalyseStatus);
        }
    }
    /// <summary>
    /// Writes every receive diagnostic text for the rebuilt status and marks each one as coming
    /// from a WAV re-analysis. It then refreshes the balance, the measures and the lab overview,
    /// and finally adds a diagnostic entry.
    /// </summary>
    private void AktualisiereFb2RxWavWiederanalyse(
        Fb2SchmalbandRundlaufStatus status,
        Fb2RxPruefberichtZeile zeile,
        Fb2SchmalbandRxPruefberichtProtokoll protokoll,
        Fb2SchmalbandRxWavWiederanalyseEreignis wiederanalyseEreignis)
    {
        Fb2SchmalbandAudioRxTestAuswertung auswertung = status.RxTestAuswertung;
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan sampleEntscheidungen = status.RxSampleEntscheidungen;
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitDiagnose = status.RxSoftbitDiagnose;
        Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose = status.RxDemapperDiagnose;
        Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose = status.RxDatenRuecklaufDiagnose;
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan fecNutzdatenDiagnose = status.RxFecNutzdatenDiagnose;

        // The balance is built from the event alone. Passing it on below also updates and persists
        // the comparison list.
        Fb2SchmalbandRxWavWiederanalyseBilanz wiederanalyseBilanz =
            Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeBilanz(wiederanalyseEreignis);
        Fb2RxWavWiederanalyseStatus =
            $"FB2-RX-WAV-Wiederanalyse {status.Profil.Kurzname}: {Path.GetFileName(protokoll.AudioAufnahmePfad)}, Protokoll {wiederanalyseEreignis.ProtokollId}, Bericht {wiederanalyseEreignis.BerichtPruefsummeAlt:X4}/{wiederanalyseEreignis.BerichtPruefsummeAktuell:X4}, Audio-CRC {wiederanalyseEreignis.AudioSamplePruefsumme:X4}, RXT {wiederanalyseEreignis.AuswertungPruefsumme:X4}, Status {wiederanalyseEreignis.Abweichungsstatus}; keine produktive RX-Umschaltung.";
        AktualisiereFb2RxWavWiederanalyseBilanz(wiederanalyseBilanz);
        // N0 formats counts with the culture's group separators. The format +#;-#;0 signs the
        // deviation, so 5 prints as +5, -3 as -3 and 0 as 0.
        Fb2SchmalbandRxTestStatus =
            $"FB2-Schmalband-RX-Testauswertung {status.Profil.Kurzname}: {(auswertung.IstAuswertbar ? "auswertbar" : "wartet")}, WAV-Wiederanalyse, {auswertung.Aufzeichnung.SampleAnzahl:N0}/{auswertung.ErwarteteRahmenSamples:N0} Sample(s), Abweichung {auswertung.SampleAbweichung:+#;-#;0}, Peak {auswertung.Aufzeichnung.Spitzenwert:0.000}, RMS {auswertung.Aufzeichnung.Effektivwert:0.000}, CRC {auswertung.AuswertungPruefsumme:X4}; {(auswertung.IstFreigegeben ? "freigegeben" : "keine produktive RX-Freigabe")}.";
        Fb2SchmalbandRxSampleEntscheidungStatus =
            $"FB2-Schmalband-RX-Sampleentscheidungen {status.Profil.Kurzname}: {(sampleEntscheidungen.IstAuswertbar ? "geprüft" : "wartet")}, WAV-Wiederanalyse, {sampleEntscheidungen.ReferenzTreffer:N0}/{sampleEntscheidungen.EntscheidbareSymbole:N0} Treffer, {sampleEntscheidungen.Abweichungen:N0} Abweichung(en), Pegel {sampleEntscheidungen.MittlererPegelProzent:N0} %, CRC {sampleEntscheidungen.PlanPruefsumme:X4}; {(sampleEntscheidungen.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxSoftbitDiagnoseStatus =
            $"FB2-Schmalband-RX-Softbitdiagnose {status.Profil.Kurzname}: {(softbitDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, WAV-Wiederanalyse, {softbitDiagnose.ReferenzTreffer:N0}/{softbitDiagnose.EntscheidbareSoftbits:N0} Softbit-Treffer, {softbitDiagnose.Abweichungen:N0} Abweichung(en), Zuverlässigkeit {softbitDiagnose.MittlereZuverlaessigkeitProzent:N0} %, CRC {softbitDiagnose.PlanPruefsumme:X4}; {(softbitDiagnose.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxDemapperDiagnoseStatus =
            $"FB2-Schmalband-RX-Demapperdiagnose {status.Profil.Kurzname}: {(demapperDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, WAV-Wiederanalyse, {demapperDiagnose.AuswertbareGruppen:N0}/{demapperDiagnose.GruppenAnzahl:N0} Gruppe(n), {demapperDiagnose.ReferenzTreffer:N0}/{demapperDiagnose.SoftbitAnzahl:N0} Softbit-Treffer, {demapperDiagnose.Abweichungen:N0} Abweichung(en), CRC {demapperDiagnose.PlanPruefsumme:X4}; {(demapperDiagnose.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxDatenRuecklaufDiagnoseStatus =
            $"FB2-Schmalband-RX-Datenrücklaufdiagnose {status.Profil.Kurzname}: {(datenRuecklaufDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, WAV-Wiederanalyse, {datenRuecklaufDiagnose.AuswertbareBloecke:N0}/{datenRuecklaufDiagnose.BlockAnzahl:N0} Block(e), {datenRuecklaufDiagnose.ByteTreffer:N0}/{datenRuecklaufDiagnose.ByteAnzahl:N0} Byte-Treffer, {datenRuecklaufDiagnose.BitAbweichungen:N0} Bitabweichung(en), CRC {datenRuecklaufDiagnose.PlanPruefsumme:X4}; {(datenRuecklaufDiagnose.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxFecNutzdatenDiagnoseStatus =
            $"FB2-Schmalband-RX-FEC-/Nutzdatendiagnose {status.Profil.Kurzname}: {(fecNutzdatenDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, WAV-Wiederanalyse, {fecNutzdatenDiagnose.GueltigeFecBloecke:N0}/{fecNutzdatenDiagnose.BlockAnzahl:N0} FEC-Block(e), {fecNutzdatenDiagnose.GueltigeNutzdatenBloecke:N0} Nutzdatenblock(e), {fecNutzdatenDiagnose.FecEingangByteAbweichungen:N0} FEC- und {fecNutzdatenDiagnose.NutzdatenByteAbweichungen:N0} Nutzdatenabweichung(en), CRC {fecNutzdatenDiagnose.PlanPruefsumme:X4}; {(fecNutzdatenDiagnose.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        // The measures come from the rebuilt status's chain event, so they replace those of the
        // last live run.
        AktualisiereFb2SchmalbandRxMassnahmen(status.Profil, status.RxKettenEreignis);
        // The progress value is 0 for an invalid evaluation, 0.5 for a valid one that cannot be
        // evaluated, and 1 for one that is valid and can be evaluated. The transfer mode is always
        // passed as ZweiFskRobust.
        AktualisiereFb2LaborUebersicht(
            "WAV-RX",
            Fb2UebertragungsModus.ZweiFskRobust,
            status.Sequenznummer,
            auswertung.IstGueltig ? auswertung.IstAuswertbar ? 1d : 0.5d : 0d,
            auswertung.Aufzeichnung.DauerSekunden,
            wiederanalyseEreignis.Meldung,
            wiederanalyseEreignis.NaechsteAktion,
            status.Profil.AnzeigeName,
            status.Profil.Kurzname);

        // The diagnostic entry repeats the overall re-analysis status text.
        FuegeDiagnoseHinzu("FB2-RX", "WAV-Wiederanalyse", Fb2RxWavWiederanalyseStatus);
    }

    /// <summary>
    /// Resets the balance to its waiting text. The comparison list is left as it is.
    /// </summary>
    private void LeereFb2RxWavWiederanalyseBilanz()
    {
        Fb2RxWavWiederanalyseBilanz.Clear();
        Fb2RxWavWiederanalyseBilanzStatus = "FB2-RX-WAV-Bilanz: wartet auf eine erfolgreiche Wiederanalyse.";
    }

    /// <summary>
    /// Copies the balance rows into view rows and sets the summary text. It then updates the
    /// comparison list, which must come after the balance has been built.
    /// </summary>
    private void AktualisiereFb2RxWavWiederanalyseBilanz(Fb2SchmalbandRxWavWiederanalyseBilanz bilanz)
    {
        Fb2RxWavWiederanalyseBilanz.Clear();
        foreach (Fb2SchmalbandRxWavWiederanalyseBilanzZeile zeile in bilanz.Zeilen)
        {
            Fb2RxWavWiederanalyseBilanz.Add(new Fb2RxWavWiederanalyseBilanzZeile(
                zeile.Pruefpunkt,
                zeile.Referenz,
                zeile.Wiederanalyse,
                zeile.Bewertung,
                zeile.Hinweis));
        }

        Fb2RxWavWiederanalyseBilanzStatus =
            $"FB2-RX-WAV-Bilanz {bilanz.ProtokollId}: {bilanz.Gesamtstatus}, CRC {bilanz.BilanzPruefsumme:X4}. {bilanz.NaechsteAktion}";
        AktualisiereFb2RxWavWiederanalyseVergleich(bilanz);
    }

    /// <summary>
    /// Keeps one entry per protocol ID, ignoring letter case, with the newest at the front, and
    /// trims the list to 12 from the end. Example: with 12 entries, a new ID gives 13 after the
    /// insert and the oldest is dropped; a known ID is removed and reinserted, so the count stays
    /// 12.
    /// </summary>
    private void AktualisiereFb2RxWavWiederanalyseVergleich(Fb2SchmalbandRxWavWiederanalyseBilanz bilanz)
    {
        Fb2SchmalbandRxWavWiederanalyseVergleichEintrag eintrag =
            Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeVergleichEintrag(bilanz, DateTimeOffset.Now);
        _fb2RxWavWiederanalyseVergleichEintraege.RemoveAll(vorhanden =>
            string.Equals(vorhanden.ProtokollId, eintrag.ProtokollId, StringComparison.OrdinalIgnoreCase));
        _fb2RxWavWiederanalyseVergleichEintraege.Insert(0, eintrag);
        while (_fb2RxWavWiederanalyseVergleichEintraege.Count > 12)
        {
            _fb2RxWavWiederanalyseVergleichEintraege.RemoveAt(_fb2RxWavWiederanalyseVergleichEintraege.Count - 1);
        }

        // Persisting happens after the in-memory update. If it fails, the in-memory list stays
        // changed and only the display and diagnostics report the failure.
        try
        {
            _fb2RxWavWiederanalyseVergleichSpeicher.Speichere(_fb2RxWavWiederanalyseVergleichEintraege);
            AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("lokal gespeichert");
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException)
        {
            AktualisiereFb2RxWavWiederanalyseVergleichAnzeige($"Speichern fehlgeschlagen: {ausnahme.Message}");
            // Logs whatever Fb2RxWavWiederanalyseVergleichStatus holds after the display refresh
            // call above.
            FuegeDiagnoseHinzu(
                "FB2-RX",
                "WAV-Vergleich-Speicher",
                Fb2RxWavWiederanalyseVergleichStatus);
        }
    }
}
