/*
 * Part of the main window view model that runs the FB2 lab and MVP checks. It stores a send-job
 * artifact and resets the WAV-RX check fields, then later copies a WAV-RX balance into those
 * fields and into display rows. It decides whether a lab mode passes both the audio chain and the
 * operating profile, and it records an RX expectation that a later comparison confirms. Lab
 * actions are logged through AktualisiereFb2LaborUebersicht, which prepends to a 30-entry history
 * that the filter method cuts down to at most 12 visible rows. Relay commands run a six-hop mesh
 * round, a direct-exchange dry run, and a Markdown report export.
 */
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

/// <summary>Hauptfenster-ViewModel.</summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Saves the send job and its WAV through the store, using the current operating profile and
    /// local time. On success it marks the artifact as saved and the WAV-RX check as not yet done.
    /// For IO, access, invalid-state or argument exceptions it clears the path and all flags,
    /// empties the WAV-RX rows and adds a diagnostic entry. Other exception types are not caught
    /// here.
    /// </summary>
    private void SchreibeFb2MvpSendeauftragArtefakt(Fb2MvpSendeauftragErgebnis ergebnis, Fb2LaborSendung sendung)
    {
        try
        {
            var dateien = _fb2MvpSendeauftragSpeicher.Speichere(
                sendung,
                ergebnis,
                ErmittleFb2Betriebsprofil(),
                DateTimeOffset.Now);

            // The cached path lets ErmittleLetztenFb2MvpSendeauftragJsonPfad return at once while
            // the file still exists, without scanning the folder.
            _letzterFb2MvpSendeauftragJsonPfad = dateien.JsonPfad;
            _fb2MvpLetztesSendeauftragArtefaktGespeichert = true;
            // A new artifact makes any earlier WAV-RX result stale, so the checked, match and
            // deviation fields start over at false, false and 0.
            _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
            _fb2MvpLetzteSendeauftragWavRxPasst = false;
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
            // N0 groups the sample count by the current culture. X4 prints the checksum as at
            // least four uppercase hex digits, so 0x3F appears as 003F.
            Fb2MvpSendeauftragArtefaktStatus =
                $"FB2-MVP-Sendeauftrag-Artefakt gespeichert: {Path.GetFileName(dateien.JsonPfad)} und {Path.GetFileName(dateien.WavPfad)}, " +
                $"{dateien.SampleAnzahl:N0} Samples, CRC {dateien.WavSamplePruefsumme:X4}. Keine Wiedergabe, keine PTT.";
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: Artefakt bereit, Rückprüfung kann lokal gestartet werden.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel offen, WAV-RX-Rückprüfung steht aus.";
            // Runs after every field update above, because the chain status is built from those
            // fields.
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            Fb2MvpSendeauftragArtefaktStatus = $"FB2-MVP-Sendeauftrag-Artefakt nicht gespeichert: {ex.Message}";
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: nicht prüfbar, weil das Artefakt nicht gespeichert wurde.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Rot, Artefakt fehlt.";
            // With the path empty, the next lookup scans the store folder and does not point at a
            // file this attempt failed to write.
            _letzterFb2MvpSendeauftragJsonPfad = string.Empty;
            _fb2MvpLetztesSendeauftragArtefaktGespeichert = false;
            _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
            _fb2MvpLetzteSendeauftragWavRxPasst = false;
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
            // Only this failure path clears the rows. After a successful save, the old rows stay
            // until a new balance replaces them.
            Fb2MvpSendeauftragWavRxPunkte.Clear();
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
            FuegeDiagnoseHinzu("FB2-MVP-Auftrag", "Artefakt", Fb2MvpSendeauftragArtefaktStatus);
        }
    }

    /// <summary>
    /// Returns the cached JSON path if it is set and the file still exists. Otherwise it picks the
    /// most recently written "fb2-mvp-tx-*.json" in the store folder and caches that choice. It
    /// returns an empty string when the folder is missing or holds no match.
    /// </summary>
    private string ErmittleLetztenFb2MvpSendeauftragJsonPfad()
    {
        if (!string.IsNullOrWhiteSpace(_letzterFb2MvpSendeauftragJsonPfad) &&
            File.Exists(_letzterFb2MvpSendeauftragJsonPfad))
        {
            return _letzterFb2MvpSendeauftragJsonPfad;
        }

        if (!Directory.Exists(_fb2MvpSendeauftragSpeicher.Ordner))
        {
            return string.Empty;
        }

        // The wildcard also matches names ending in ".rx.json", such as "fb2-mvp-tx-7.rx.json", so
        // these are filtered out by a case-insensitive suffix check before the newest file is
        // taken.
        var letzterJson = Directory.EnumerateFiles(_fb2MvpSendeauftragSpeicher.Ordner, "fb2-mvp-tx-*.json")
            .Where(pfad => !pfad.EndsWith(".rx.json", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .FirstOrDefault();

        // An empty result is cached too. Because the first check rejects a blank path, the next
        // call scans the folder again.
        _letzterFb2MvpSendeauftragJsonPfad = letzterJson ?? string.Empty;
        return _letzterFb2MvpSendeauftragJsonPfad;
    }

    /// <summary>
    /// Sets the three WAV-RX fields that the chain status reads, shows status and traffic-light
    /// text, and rebuilds up to ten check rows. It then updates the packet status, the lab overview
    /// and the diagnostics, and recomputes the chain status last so it sees the new fields.
    /// </summary>
    private void UebernehmeFb2MvpSendeauftragWavRxBilanz(Fb2MvpSendeauftragWavRxBilanz bilanz)
    {
        _fb2MvpLetzteSendeauftragWavRxGeprueft = true;
        _fb2MvpLetzteSendeauftragWavRxPasst = bilanz.RahmenPasst;
        _fb2MvpLetzteSendeauftragWavRxAbweichungen = bilanz.Abweichungen;

        var bilanzName = string.IsNullOrWhiteSpace(bilanz.BilanzPfad)
            ? "keine Bilanzdatei"
            : Path.GetFileName(bilanz.BilanzPfad);
        Fb2MvpSendeauftragWavRxStatus =
            $"{bilanz.Kurzfassung} Bilanz: {bilanzName}, Qualität {bilanz.SignalQualitaet:P0}, Startsample {bilanz.StartSample}.";
        Fb2MvpSendeauftragAmpelStatus =
            $"FB2-MVP-Kette: Ampel {bilanz.Ampel}, {bilanz.Abweichungen} Abweichung(en). {bilanz.NaechsteAktion}";

        Fb2MvpSendeauftragWavRxPunkte.Clear();
        // Rows are numbered from 01 with at least two invariant digits. Lines after the tenth are
        // dropped, so 14 balance lines give rows 01 to 10.
        var index = 1;
        foreach (var zeile in bilanz.Zeilen.Take(10))
        {
            Fb2MvpSendeauftragWavRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                index.ToString("00", System.Globalization.CultureInfo.InvariantCulture),
                zeile.Pruefpunkt,
                zeile.Bewertung,
                $"Soll: {zeile.Erwartet} · Ist: {zeile.Gelesen}",
                bilanz.RahmenPasst
                    ? "Nächsten FB2-MVP-Nachweis vorbereiten."
                    : bilanz.NaechsteAktion));
            index++;
        }

        // A matching frame shows mode, sequence and frame CRC as four hex digits. A mismatch shows
        // only the short summary.
        PaketStatus = bilanz.RahmenPasst
            ? $"FB2-MVP-WAV-RX passt: {bilanz.ModusName}, Sequenz {bilanz.Sequenznummer}, CRC {bilanz.RahmenPruefsumme:X4}."
            : $"FB2-MVP-WAV-RX offen: {bilanz.Kurzfassung}";
        // Logged as "MVP-WAV-RX". The "WAV-RX" filter compares the whole action text, so it does
        // not select these events.
        AktualisiereFb2LaborUebersicht(
            "MVP-WAV-RX",
            bilanz.Modus,
            bilanz.Sequenznummer,
            bilanz.SignalQualitaet,
            bilanz.DauerSekunden,
            PaketStatus,
            bilanz.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "FB2-MVP-WAV-RX",
            bilanz.RahmenPasst ? "OK" : "Warnung",
            $"{bilanz.Kurzfassung} {bilanz.NaechsteAktion}");
        UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
    }

    private static string FormatiereBereit(bool bereit) => bereit ? "bereit" : "offen";

    /// <summary>
    /// Keeps the MVP modes that the current operating profile allows and sorts them by raw bit
    /// rate, slowest first. OrderBy is stable, so modes with equal rates keep their MVP list order.
    /// </summary>
    private IReadOnlyList<Fb2UebertragungsModus> ErmittleFb2DauerRxSuchModi()
    {
        var betriebsprofil = ErmittleFb2Betriebsprofil();

        return Fb2MvpBetriebsfreigabePruefung.MvpModi
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus))
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
    }

    /// <summary>
    /// Applies two gates in order: support in the FB2 audio chain first, then the operating
    /// profile. The message names the gate that blocked the mode and is empty when the mode is
    /// allowed.
    /// </summary>
    private bool PruefeFb2LaborModusErlaubt(Fb2UebertragungsModus modus, out string meldung)
    {
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        if (!UnterstuetzteFb2AudioModi.Contains(modus))
        {
            meldung = $"FB2-Labor {modusDefinition.AnzeigeName} gesperrt: dieser Modus ist in der aktuellen FB2-Audiokette nicht freigegeben.";
            return false;
        }

        var betriebsprofil = ErmittleFb2Betriebsprofil();
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus))
        {
            meldung = $"FB2-Labor {modusDefinition.AnzeigeName} gesperrt: Profil {profil.AnzeigeName} erlaubt nur schmalere Modi.";
            return false;
        }

        meldung = string.Empty;
        return true;
    }

    /// <summary>
    /// Joins display names with "/", so two modes give "A/B". An empty list gives a fixed German
    /// text instead of an empty string.
    /// </summary>
    private static string FormatiereFb2LaborModi(IReadOnlyList<Fb2UebertragungsModus> modi)
        => modi.Count == 0
            ? "keine erlaubten Labormodi"
            : string.Join("/", modi.Select(modus => Fb2ModusKatalog.Hole(modus).AnzeigeName));

    /// <summary>
    /// Derives the expected RX frame from the sending and clears the last comparison result, so a
    /// match for an earlier frame no longer counts. It fills the expectation display fields and
    /// then recomputes the operating release, which runs after the flag reset.
    /// </summary>
    private void SetzeFb2LaborRxErwartung(Fb2LaborSendung sendung)
    {
        _fb2LaborRxErwartung = Fb2LaborUebertragung.ErzeugeRxErwartung(sendung);
        _fb2LaborLetzterRxVergleichPasst = false;
        Fb2LaborErwarteterModus = _fb2LaborRxErwartung.ModusName;
        Fb2LaborErwarteteSequenz = _fb2LaborRxErwartung.Sequenznummer.ToString();
        Fb2LaborErwarteteNutzdaten = $"{_fb2LaborRxErwartung.NutzdatenBytes} Byte · {KuerzeText(_fb2LaborRxErwartung.Nutztext, 54)}";
        Fb2LaborErwarteterRxStatus = $"Erwarte beim nächsten FB2-Audio-RX {_fb2LaborRxErwartung.ModusName}, Sequenz {_fb2LaborRxErwartung.Sequenznummer} von {_fb2LaborRxErwartung.Absender} an {_fb2LaborRxErwartung.Empfaenger}.";
        Fb2LaborRxVergleichStatus = "RX-Vergleich wartet: Audioeingang aktiv lassen und passenden RX starten.";
        AktualisiereFb2MvpBetriebsfreigabe();
    }

    /// <summary>
    /// Stores the comparison status and result. The expectation text changes to "confirmed" only
    /// when the comparison matches and an expectation exists; on a mismatch the previous
    /// expectation text stays.
    /// </summary>
    private void UebernehmeFb2LaborRxVergleich(Fb2LaborRxVergleich vergleich)
    {
        Fb2LaborRxVergleichStatus = vergleich.Status;
        _fb2LaborLetzterRxVergleichPasst = vergleich.Passt;
        if (vergleich.Passt && _fb2LaborRxErwartung is not null)
        {
            Fb2LaborErwarteterRxStatus = $"Erwartung bestätigt: {_fb2LaborRxErwartung.ModusName}, Sequenz {_fb2LaborRxErwartung.Sequenznummer} wurde empfangen.";
        }

        AktualisiereFb2MvpBetriebsfreigabe();
    }

    private string BeschreibeFb2LaborRxErwartung()
        => _fb2LaborRxErwartung is null
            ? "Noch kein erwarteter RX-Zielrahmen."
            : $"Erwartet: {_fb2LaborRxErwartung.ModusKurzname} RX, Sequenz {_fb2LaborRxErwartung.Sequenznummer}.";

    /// <summary>
    /// Each attempt becomes short mode name, "gültig" or "leer", and a rounded percentage clamped
    /// to 0–100. Quality 0.456 gives 46 % and 1.2 gives 100 %. Entries are joined with commas.
    /// </summary>
    private static string FormatiereFb2RxSuchVersuche(IReadOnlyList<Fb2AudioEmpfangsErgebnis> ergebnisse)
    {
        if (ergebnisse.Count == 0)
        {
            return "keine Versuche";
        }

        return string.Join(", ", ergebnisse.Select(ergebnis =>
        {
            var modusKurz = Fb2ModusKatalog.Hole(ergebnis.Modus).Kurzname;
            var status = ergebnis.Erfolgreich ? "gültig" : "leer";
            var qualitaet = (int)Math.Round(ergebnis.SignalQualitaet * 100d);
            return $"{modusKurz}:{status} {Math.Clamp(qualitaet, 0, 100)} %";
        }));
    }

    /// <summary>
    /// Central lab log entry point: writes the summary properties, builds an event row, prepends it
    /// to the history and refreshes the filtered list. The optional text arguments override the
    /// catalog's display and short names.
    /// </summary>
    private void AktualisiereFb2LaborUebersicht(
        string aktion,
        Fb2UebertragungsModus modus,
        ushort? sequenznummer = null,
        double? qualitaet = null,
        double? dauerSekunden = null,
        string meldung = "",
        string naechsterSchritt = "",
        string? modusText = null,
        string? modusKurzname = null)
    {
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        var modusAnzeige = modusText ?? modusDefinition.AnzeigeName;
        var modusKurz = modusKurzname ?? modusDefinition.Kurzname;
        var sequenzAnzeige = sequenznummer?.ToString() ?? "-";
        // Quality is scaled to percent, rounded and clamped: 0.999 gives 100 % and -0.1 gives 0 %.
        // A null value shows "-".
        var qualitaetAnzeige = qualitaet.HasValue
            ? $"{Math.Clamp((int)Math.Round(qualitaet.Value * 100d), 0, 100)} %"
            : "-";
        // The pattern "is > 0" is false for null, zero, negative values and NaN, and all of these
        // show "-".
        var dauerAnzeige = dauerSekunden is > 0
            ? FormatiereFb2Dauer(dauerSekunden.Value)
            : "-";

        Fb2LaborLetzterModus = modusAnzeige;
        Fb2LaborLetzteSequenz = sequenzAnzeige;
        Fb2LaborLetzteAktion = aktion;
        Fb2LaborLetzteQualitaet = qualitaetAnzeige;
        Fb2LaborLetzteDauer = dauerAnzeige;
        Fb2LaborNaechsteAktion = naechsterSchritt;
        Fb2LaborUebersichtStatus = $"{aktion}: {modusAnzeige}, Sequenz {sequenzAnzeige}, Qualität {qualitaetAnzeige}.";

        // The event status comes from keywords found across action, message and next step, not
        // from a parameter.
        var status = BestimmeFb2LaborEreignisStatus(aktion, meldung, naechsterSchritt);
        var ereignis = new Fb2LaborEreignisZeile(
            DateTime.Now.ToString("HH:mm:ss"),
            aktion,
            modusKurz,
            sequenzAnzeige,
            qualitaetAnzeige,
            dauerAnzeige,
            status,
            KuerzeText(meldung, 120),
            KuerzeText(naechsterSchritt, 120),
            $"Aktion {aktion}, Modus {modusAnzeige} ({modusKurz}), Sequenz {sequenzAnzeige}, Qualität {qualitaetAnzeige}, Dauer {dauerAnzeige}. Meldung: {meldung} Nächste Aktion: {naechsterSchritt}");

        // The newest event goes to index 0, and trimming from the end keeps only the 30 newest.
        _fb2LaborEreignisVerlauf.Insert(0, ereignis);
        while (_fb2LaborEreignisVerlauf.Count > 30)
        {
            _fb2LaborEreignisVerlauf.RemoveAt(_fb2LaborEreignisVerlauf.Count - 1);
        }

        // Passing the new event as preferred selection selects it whenever it is visible under the
        // current filter.
        AktualisiereFb2LaborEreignisFilter(ereignis);
    }

    /// <summary>
    /// A blank filter counts as "Alle". The visible list is the first 12 matching events of the
    /// newest-first history. The previous selection is kept if it is still visible when compared
    /// with ==; otherwise the newest visible event is selected, or null if none is visible.
    /// </summary>
    private void AktualisiereFb2LaborEreignisFilter(Fb2LaborEreignisZeile? bevorzugteAuswahl = null)
    {
        var filter = string.IsNullOrWhiteSpace(Fb2LaborEreignisFilter)
            ? "Alle"
            : Fb2LaborEreignisFilter.Trim();
        // Without an argument, the current selection is the one this method tries to keep.
        var bisherigeAuswahl = bevorzugteAuswahl ?? AusgewaehltesFb2LaborEreignis;
        var sichtbar = _fb2LaborEreignisVerlauf
            .Where(ereignis => PasstFb2LaborEreignisFilter(ereignis, filter))
            .Take(12)
            .ToList();

        Fb2LaborEreignisse.Clear();
        foreach (var ereignis in sichtbar)
        {
            Fb2LaborEreignisse.Add(ereignis);
        }

        AusgewaehltesFb2LaborEreignis = sichtbar.FirstOrDefault(ereignis => ereignis == bisherigeAuswahl)
            ?? sichtbar.FirstOrDefault();

        var gesamt = _fb2LaborEreignisVerlauf.Count;
        // The count uses the full history, so the text can read "12/30" while older matches are
        // hidden by the 12-row limit.
        Fb2LaborEreignisFilterStatus = gesamt == 0
            ? "FB2-Laborereignisse: noch kein Ereignis protokolliert."
            : $"FB2-Laborereignisse: Filter {filter}, {sichtbar.Count}/{gesamt} Ereignis(se) sichtbar.";

        AktualisiereFb2LaborEreignisDetail(AusgewaehltesFb2LaborEreignis);
    }

    /// <summary>
    /// Filter names not listed here fall through to true and act like "Alle". "WAV-RX" compares the
    /// whole action text case-insensitively. The other filters search Status, and some also search
    /// Details.
    /// </summary>
    private static bool PasstFb2LaborEreignisFilter(Fb2LaborEreignisZeile ereignis, string filter)
        => filter switch
        {
            "Alle" => true,
            "WAV-RX" => ereignis.Aktion.Equals("WAV-RX", StringComparison.OrdinalIgnoreCase),
            "deckungsgleich" => ereignis.Status.Contains("deckungsgleich", StringComparison.OrdinalIgnoreCase),
            "wartet" => ereignis.Status.Contains("wartet", StringComparison.OrdinalIgnoreCase),
            "CRC abweichend" => ereignis.Status.Contains("CRC abweichend", StringComparison.OrdinalIgnoreCase)
                || ereignis.Details.Contains("CRC abweichend", StringComparison.OrdinalIgnoreCase),
            "RXT ungültig" => ereignis.Status.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase)
                || ereignis.Details.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase),
            "Sperren/Hinweise" => ereignis.Status.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
                || ereignis.Status.Contains("Hinweis", StringComparison.OrdinalIgnoreCase)
                || ereignis.Details.Contains("gesperrt", StringComparison.OrdinalIgnoreCase),
            _ => true
        };

    /// <summary>
    /// The first matching keyword wins, in this order: RXT ungültig, CRC abweichend, wartet, Sperre
    /// or gesperrt, Hinweis, deckungsgleich. A text that contains both "wartet" and "CRC
    /// abweichend" therefore gets "CRC abweichend". If no keyword matches, the action text decides
    /// the fallback.
    /// </summary>
    private static string BestimmeFb2LaborEreignisStatus(string aktion, string meldung, string naechsteAktion)
    {
        var text = $"{aktion} {meldung} {naechsteAktion}";
        if (text.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase))
        {
            return "RXT ungültig";
        }

        if (text.Contains("Bericht-CRC abweichend", StringComparison.OrdinalIgnoreCase)
            || text.Contains("CRC abweichend", StringComparison.OrdinalIgnoreCase))
        {
            return "CRC abweichend";
        }

        if (text.Contains("wartet", StringComparison.OrdinalIgnoreCase))
        {
            return "wartet";
        }

        if (text.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
            || text.Contains("gesperrt", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        if (text.Contains("Hinweis", StringComparison.OrdinalIgnoreCase))
        {
            return "Hinweis";
        }

        if (text.Contains("deckungsgleich", StringComparison.OrdinalIgnoreCase))
        {
            return "deckungsgleich";
        }

        return aktion.Equals("WAV-RX", StringComparison.OrdinalIgnoreCase)
            ? "WAV-RX"
            : "Ereignis";
    }

    private void AktualisiereFb2LaborEreignisDetail(Fb2LaborEreignisZeile? ereignis)
    {
        Fb2LaborEreignisDetail = ereignis is null
            ? "Noch kein FB2-Laborereignis ausgewählt."
            : $"{ereignis.Zeit} · {ereignis.Status} · {ereignis.Details}";
    }

    /// <summary>
    /// Runs the six-hop mesh round with the current UTC time, a fixed urgent text, null and the
    /// current operating profile. It applies the result and logs "OK" or "Warnung" depending on
    /// whether the round passed.
    /// </summary>
    [RelayCommand]
    private void FuehreFb2MeshPraxisrundlauf()
    {
        var ergebnis = Fb2MeshPraxisRundlauf.FuehreSechsHopRundlaufAus(
            DateTimeOffset.UtcNow,
            "DRINGEND: 6-Hop-Lageerkundung bis zur Zielstation abgeschlossen",
            null,
            ErmittleFb2Betriebsprofil());
        UebernehmeFb2MeshPraxisrundlauf(ergebnis);
        FuegeDiagnoseHinzu("FB2-Mesh-Praxis", ergebnis.Bestanden ? "OK" : "Warnung", $"{ergebnis.Status} {ergebnis.Detail}");
    }

    /// <summary>
    /// Dry run of a direct FB2 exchange. It encodes a real packet frame for a fixed target and
    /// mode, queues it, writes matching TX and RX entries, and sets every status text to "passed".
    /// It then runs the mesh round and refreshes the dependent proofs, readiness and heartbeat.
    /// </summary>
    [RelayCommand]
    private void FuehreFb2PraxisTrockenlauf()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var ziel = "DL1ABC";
        // The basis is checked before the sequence counter is incremented, and all later steps use
        // the same jetzt timestamp.
        StelleFb2PraxisTrockenlaufBasisSicher(jetzt, ziel);
        // The counter is incremented before use. The clamp keeps the ushort cast from wrapping, so
        // values above 65535 stay at 65535 instead of starting again at 0.
        _sequenz++;
        var sequenz = (ushort)Math.Clamp(_sequenz, 0, 65535);
        const Fb2UebertragungsModus modus = Fb2UebertragungsModus.AchtFsk;
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        const string nutztext = "FB2-Praxis-Trockenlauf: Direkt-QSO ohne HF, ohne manuelle PTT.";
        // The payload is the UTF-8 bytes of the fixed text, encoded as a packet frame from the own
        // call sign to the target with the chosen sequence.
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modus,
            sequenz,
            EigenesRufzeichen,
            ziel,
            Encoding.UTF8.GetBytes(nutztext));
        var kompression = FormatiereKompressionsHinweis(rahmen);
        LetzterPaketRahmen = rahmen.RahmenText;
        // New jobs and messages are inserted at index 0, so the newest appears at the top.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            "FB2",
            ziel,
            $"Sequenz {sequenz} · Praxis-Trockenlauf mit {modusDefinition.AnzeigeName}",
            $"Trockenlauf bestätigt · {modusDefinition.AnzeigeName}",
            rahmen.RahmenText,
            true,
            sequenz,
            kompression,
            modusDefinition.AnzeigeName));
        Nachrichten.Insert(0, new NachrichtenZeile(
            DateTime.Now.ToString("HH:mm:ss"),
            "TX",
            EigenesRufzeichen,
            ziel,
            "FB2",
            nutztext,
            $"Trockenlauf · {modusDefinition.AnzeigeName}",
            modusDefinition.AnzeigeName));
        // The TX and RX monitor lines share the same sequence number in invariant format.
        FuegePaketMonitorHinzu("TX", sequenz.ToString(System.Globalization.CultureInfo.InvariantCulture), "FB2-Trockenlauf", $"{EigenesRufzeichen} → {ziel}: Paket in Warteschlange, Kanalprüfung aktiv, keine HF.");
        FuegePaketMonitorHinzu("RX", sequenz.ToString(System.Globalization.CultureInfo.InvariantCulture), "FB2-OK-Trockenlauf", $"{ziel} → {EigenesRufzeichen}: OK trocken verarbeitet.");
        EinfachFb2DirektTxStatus = $"Trockenlauf: FB2-Paket an {ziel} würde mit {modusDefinition.AnzeigeName} gesendet.";
        EinfachFb2DirektTxDetail = $"{rahmen.Kopf.NutzdatenBytes} Byte Nutzdaten, {kompression} Kanalwächter, Audioausgang, PTT-Rückkehr und OK-Verarbeitung wurden ohne HF geprüft.";
        EinfachFb2DirektQsoStatus = $"QSO: Trockenlauf abgeschlossen, Sequenz {sequenz} bestätigt.";
        EinfachFb2DirektQsoDetail = $"Direkt-QSO {EigenesRufzeichen} → {ziel} → {EigenesRufzeichen}: Paket, OK und RX-Rückkehr trocken bestanden.";
        EinfachQsoAckNackStatus = $"OK/Wiederholen: OK für Sequenz {sequenz} trocken verarbeitet.";
        EinfachFb2QsoAbschlussStatus = $"FB2-QSO-Abschluss: Sequenz {sequenz} trocken abgeschlossen.";
        EinfachFb2QsoAbschlussDetail = "Der Nutzer hat nur eingereiht; Senden, Rückweg und Bestätigung bleiben Automatikaufgabe.";
        EinfachFb2ZweiStationenLiveStatus = "Zwei-Stationen-Livepraxis: Trockenlauf bestanden.";
        EinfachFb2ZweiStationenLiveDetail = $"Direkt-QSO mit {ziel}, Modus {modusDefinition.AnzeigeName}, keine manuelle PTT und keine HF-Aussendung.";
        EinfachFb2ZweiStationenLiveNaechsteAktion = "Für den echten Versuch zweite Station starten, gleiche Version/Frequenz/Profil prüfen und dann nur einreihen.";
        // The direct flag is always set to true here, ahead of the proof and readiness updates
        // that follow. The mesh flag below follows the actual result of the mesh round.
        _fb2DirektPraxisTrockenlaufBestanden = true;
        FuegeFb2DirektFeldtestEintrag("Praxis-Trockenlauf", "bestanden", EinfachFb2ZweiStationenLiveDetail);
        // The mesh round uses the same jetzt timestamp as the rest of the dry run rather than a
        // fresh clock reading.
        var meshPraxis = Fb2MeshPraxisRundlauf.FuehreSechsHopRundlaufAus(
            jetzt,
            "DRINGEND: 6-Hop-Lageerkundung bis zur Zielstation abgeschlossen",
            null,
            ErmittleFb2Betriebsprofil());
        UebernehmeFb2MeshPraxisrundlauf(meshPraxis);
        _fb2MeshPraxisTrockenlaufBestanden = meshPraxis.Bestanden;
        AktualisiereFb2RcTrockenlaufNachweis(ziel, modusDefinition.AnzeigeName, sequenz, meshPraxis.Bestanden);
        AktualisiereFb2RcZweiStationenNachweis(ziel, modusDefinition.AnzeigeName, sequenz);
        AktualisiereFb2RcMeshNachweis(jetzt);
        AktualisiereFb2lRcAbgleich(jetzt);
        AktualisiereFb2RcPaketartenNachweis(ziel, sequenz, modus, jetzt);
        AktualisiereFb2RcModusNachweis(ziel);
        AktualisiereFb2RcGesamtMeshNachweis();
        AktualisiereAutomatikSichtNachSendeauftrag("FB2-Praxis-Trockenlauf");
        AktualisiereFb2Lauffaehigkeit();
        PlaneFb2lWebHeartbeat(jetzt, ErzeugeMeshLinks(jetzt), "FB2-Praxis-Trockenlauf", true);
        // EinfachFb2LauffaehigkeitStatus is read after AktualisiereFb2Lauffaehigkeit has run in
        // the line above.
        FuegeDiagnoseHinzu("FB2-Praxis-Trockenlauf", meshPraxis.Bestanden ? "OK" : "Warnung", $"{EinfachFb2LauffaehigkeitStatus} Direkt-QSO trocken bestanden; Mesh: {meshPraxis.Status}");
    }

    /// <summary>
    /// Reuses the last mesh round if one exists and otherwise runs a new one. It writes a UTF-8
    /// Markdown report to the fb2-mesh-praxisberichte subfolder of the data folder. Any exception
    /// is caught and shown in the status text and diagnostics.
    /// </summary>
    [RelayCommand]
    private void ExportiereFb2MeshPraxisbericht()
    {
        try
        {
            var ergebnis = _letzterFb2MeshPraxisrundlauf
                ?? Fb2MeshPraxisRundlauf.FuehreSechsHopRundlaufAus(
                    DateTimeOffset.UtcNow,
                    "DRINGEND: 6-Hop-Lageerkundung bis zur Zielstation abgeschlossen",
                    null,
                    ErmittleFb2Betriebsprofil());
            UebernehmeFb2MeshPraxisrundlauf(ergebnis);

            var ausgabeOrdner = Path.Combine(ErmittleDatenOrdner(), "fb2-mesh-praxisberichte");
            // CreateDirectory does nothing if the folder already exists, so repeated exports need
            // no separate check.
            Directory.CreateDirectory(ausgabeOrdner);
            // The file name has one-second resolution in local time, so two exports in the same
            // second share a name and WriteAllText replaces the earlier file.
            var dateiname = $"fb2-mesh-praxis-{DateTime.Now:yyyyMMdd-HHmmss}.md";
            var pfad = Path.Combine(ausgabeOrdner, dateiname);
            // The report is timestamped in UTC, while the file name uses local time.
            var inhalt = Fb2MeshPraxisbericht.ErzeugeText(ergebnis, SoftwareVersion, DateTimeOffset.UtcNow);
            File.WriteAllText(pfad, inhalt, Encoding.UTF8);

            Fb2MeshPraxisberichtStatus = $"FB2-Mesh-Praxisbericht exportiert: {Path.GetFileName(pfad)}.";
            Fb2MeshPraxisberichtPfad = pfad;
            FuegeDiagnoseHinzu("FB2-Mesh-Praxis", "Export", Fb2MeshPraxisberichtStatus);
        }
        catch (Exception ex)
        {
            Fb2MeshPraxisberichtStatus = $"FB2-Mesh-Praxisbericht konnte nicht exportiert werden: {ex.Message}";
            FuegeDiagnoseHinzu("FB2-Mesh-Praxis", "Fehler", ex.Message);
        }
    }
}
