/*
 * Saves a field-test acceptance protocol as a JSON file and a matching HTML report in a subfolder,
 * loads it back, lists recent ones and re-checks a saved file against its QSO protocol. Speichere
 * rejects the protocol unless its release flags hold and it has at least one check point. It then
 * stamps a CRC-16 computed over the JSON with the checksum field zeroed. Pruefe recomputes that
 * checksum with the same static serializer options, compares it with the QSO protocol in eight
 * numbered check points, and folds them into OK, Warnung or Sperre. PruefeSzenarien calls Pruefe
 * again with deliberately altered inputs to show that the checks block or warn as intended.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class Fb2MvpFeldtestAbnahmeProtokollSpeicher
{
    /// <summary>
    /// Shared by writing, reading and both checksum calculations. Any change here changes the
    /// serialized bytes and so every recomputed CRC, which makes files saved earlier fail check
    /// point 01.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();
    private readonly string _ordner;

    public Fb2MvpFeldtestAbnahmeProtokollSpeicher(string basisOrdner)
    {
        // The folder is not created here. Speichere creates it on demand, and LadeUebersicht
        // returns an empty list while it does not exist.
        _ordner = Path.Combine(basisOrdner, "fb2-mvp-feldtest-abnahmen");
    }

    public string Ordner => _ordner;

    public Fb2MvpFeldtestAbnahmeProtokollDateien Speichere(
        Fb2MvpFeldtestAbnahmeProtokoll protokoll)
    {
        ArgumentNullException.ThrowIfNull(protokoll);
        // The guards run in order and throw before anything touches the disk, so a rejected
        // protocol leaves no partial files. Pruefe's point 07 repeats the same conditions to catch
        // files edited after saving.
        if (!protokoll.AbnahmeBereit)
        {
            throw new InvalidOperationException(
                "FB2-MVP-Abnahme-Protokolle werden erst gespeichert, wenn " +
                "die Feldtest-Abnahme bereit ist.");
        }

        if (!protokoll.QsoProtokollPflichtErfuellt ||
            string.IsNullOrWhiteSpace(protokoll.QsoProtokollId))
        {
            throw new InvalidOperationException(
                "FB2-MVP-Abnahme-Protokolle brauchen ein vollständiges " +
                "FB2-MVP-QSO-Protokoll als Pflichtnachweis.");
        }

        if (!protokoll.ProduktiverFb2TxGesperrt)
        {
            throw new InvalidOperationException(
                "FB2-MVP-Abnahme-Protokolle dürfen nur mit weiter " +
                "gesperrtem produktivem FB2-TX gespeichert werden.");
        }

        if (!protokoll.AutomatikGesperrt)
        {
            throw new InvalidOperationException(
                "FB2-MVP-Abnahme-Protokolle dürfen nur ohne automatische " +
                "Antwort, Wiederholung, Warteschlange und Mesh-Weiterleitung " +
                "gespeichert werden.");
        }

        if (protokoll.Punkte.Count == 0)
        {
            throw new InvalidOperationException(
                "Das FB2-MVP-Abnahme-Protokoll enthält keine Prüfpunkte.");
        }

        Directory.CreateDirectory(_ordner);
        // The caller's ProtokollPruefsumme is ignored because the calculation zeroes it first. The
        // checksummed copy is what gets written and returned.
        var gespeichert = protokoll with
        {
            ProtokollPruefsumme = BerechneProtokollPruefsumme(protokoll)
        };
        // Two IDs that clean to the same name overwrite each other's files. For example, "FB2
        // MVP/Abnahme 7" becomes "fb2-mvp-abnahme-7". Only names starting with "fb2-mvp-abnahme-"
        // match the pattern LadeUebersicht scans for.
        var dateiname = BereinigeDateiname(gespeichert.ProtokollId);
        var json = Path.Combine(_ordner, dateiname + ".json");
        var html = Path.Combine(_ordner, dateiname + ".html");
        // The JSON is serialized once, and those exact bytes are both written and hashed, so the
        // file CRC returned below matches the file on disk.
        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(gespeichert, JsonOptionen);
        File.WriteAllBytes(json, jsonBytes);
        // The HTML is written after the JSON. If this step throws, the JSON stays on disk without
        // its HTML, and Pruefe reports that as a non-blocking warning at point 02.
        File.WriteAllText(html, ErzeugeHtml(gespeichert), Encoding.UTF8);
        // Two different CRCs are returned. The protocol checksum covers the JSON with the checksum
        // field set to zero. The last value covers the written bytes, which already contain that
        // checksum, so the two normally differ.
        return new Fb2MvpFeldtestAbnahmeProtokollDateien(
            gespeichert.ProtokollId,
            json,
            html,
            gespeichert.ProtokollPruefsumme,
            FunkbrueckePaketCodec.Crc16Ccitt(jsonBytes));
    }

    /// <summary>
    /// Returns null for a blank or missing path, malformed JSON or an IOException. Any other
    /// exception thrown while reading propagates to the caller.
    /// </summary>
    public Fb2MvpFeldtestAbnahmeProtokoll? LadeProtokoll(string jsonPfad)
    {
        if (string.IsNullOrWhiteSpace(jsonPfad) || !File.Exists(jsonPfad))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Fb2MvpFeldtestAbnahmeProtokoll>(
                File.ReadAllText(jsonPfad, Encoding.UTF8),
                JsonOptionen);
        }
        catch (JsonException)
        {
            return null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Files that fail to load are skipped silently. Entries are sorted newest first, with ties
    /// broken by ID ignoring case. The limit is clamped to at least one, so 0 or -5 still yields up
    /// to one entry. Each matching file is fully deserialized before sorting.
    /// </summary>
    public IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollUebersichtEintrag> LadeUebersicht(
        int maximaleAnzahl = 20)
    {
        if (!Directory.Exists(_ordner))
        {
            return [];
        }

        return Directory.EnumerateFiles(_ordner, "fb2-mvp-abnahme-*.json")
            .Select(ErzeugeUebersichtEintrag)
            .Where(eintrag => eintrag is not null)
            .Select(eintrag => eintrag!)
            .OrderByDescending(eintrag => eintrag.ErstelltAm)
            .ThenBy(eintrag => eintrag.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Take(Math.Max(1, maximaleAnzahl))
            .ToArray();
    }

    private Fb2MvpFeldtestAbnahmeProtokollUebersichtEintrag? ErzeugeUebersichtEintrag(
        string jsonPfad)
    {
        var protokoll = LadeProtokoll(jsonPfad);
        if (protokoll is null)
        {
            return null;
        }

        // The HTML path is derived by swapping the extension and is not checked for existence
        // here.
        var htmlPfad = Path.ChangeExtension(jsonPfad, ".html");
        return new Fb2MvpFeldtestAbnahmeProtokollUebersichtEintrag(
            protokoll.ProtokollId,
            protokoll.ErstelltAm,
            jsonPfad,
            htmlPfad,
            protokoll.Stationspaar,
            protokoll.FrequenzText,
            protokoll.ModusName,
            protokoll.Auftragskennung,
            protokoll.Sequenznummer,
            protokoll.Status,
            protokoll.Ampel,
            protokoll.AbnahmeBereit,
            protokoll.QsoProtokollId,
            protokoll.QsoProtokollPruefsumme,
            protokoll.ProtokollPruefsumme);
    }

    /// <summary>
    /// Always produces the check points 01 to 08 in fixed order, except when the JSON cannot be
    /// loaded. Without a QSO protocol, points 03 to 06 and 08 fail as blocking. A non-null
    /// htmlAnlageVorhanden replaces the file-system check for the HTML file, which lets scenarios
    /// simulate a missing file.
    /// </summary>
    public Fb2MvpFeldtestAbnahmeProtokollPruefung Pruefe(
        string jsonPfad,
        Fb2MvpQsoProtokoll? qsoProtokoll = null,
        bool? htmlAnlageVorhanden = null)
    {
        var punkte = new List<Fb2MvpFeldtestAbnahmeProtokollPruefpunkt>();
        var protokoll = LadeProtokoll(jsonPfad);
        // An unloadable file yields a single blocking point with empty IDs and all four checksums
        // set to zero. The overall result is therefore Sperre.
        if (protokoll is null)
        {
            punkte.Add(new Fb2MvpFeldtestAbnahmeProtokollPruefpunkt(
                "01",
                "Abnahme-JSON",
                "Sperre",
                "Das Abnahme-Protokoll kann nicht geladen werden.",
                "Abnahme-Protokoll erneut aus einer grünen FB2-MVP-Feldtest-Abnahme speichern.",
                true));
            return ErzeugePruefung(
                punkte,
                string.Empty,
                string.Empty,
                0,
                0,
                0,
                0);
        }

        var erwarteteProtokollPruefsumme = BerechneProtokollPruefsumme(protokoll);
        var htmlPfad = Path.ChangeExtension(jsonPfad, ".html");
        // An explicit false forces the HTML warning without touching the disk. An explicit true
        // suppresses the check entirely.
        var htmlVorhanden = htmlAnlageVorhanden ?? File.Exists(htmlPfad);
        // Zero is only a placeholder for display. Point 04 already fails when no QSO protocol is
        // given, so this value never decides a result.
        var erwarteteQsoProtokollPruefsumme = qsoProtokoll is null
            ? (ushort)0
            : BerechneQsoProtokollPruefsumme(qsoProtokoll);
        // Any change to a serialized field after saving changes the recomputed value. A
        // hand-edited file therefore blocks here even if its content still looks plausible.
        FuegePunktHinzu(
            punkte,
            "01",
            "Abnahme-JSON",
            protokoll.ProtokollPruefsumme == erwarteteProtokollPruefsumme,
            $"Protokoll-CRC gelesen {protokoll.ProtokollPruefsumme:X4}, berechnet {erwarteteProtokollPruefsumme:X4}.",
            "Abnahme-Protokoll erneut speichern, falls die CRC abweicht.",
            true);
        // This is the only non-blocking point, so its failure alone leads to an overall Warnung
        // rather than Sperre.
        FuegePunktHinzu(
            punkte,
            "02",
            "Abnahme-HTML",
            htmlVorhanden,
            htmlVorhanden
                ? "HTML-Anlage vorhanden: " + htmlPfad + "."
                : "HTML-Anlage fehlt: " + htmlPfad + ".",
            "Abnahme-Protokoll erneut speichern, damit JSON und HTML wieder zusammen vorliegen.",
            false);
        // TextGleich trims and ignores case, so " QSO-7 " matches "qso-7".
        FuegePunktHinzu(
            punkte,
            "03",
            "QSO-Protokoll",
            qsoProtokoll is not null &&
                TextGleich(qsoProtokoll.ProtokollId, protokoll.QsoProtokollId),
            qsoProtokoll is null
                ? "QSO-Protokoll " + protokoll.QsoProtokollId + " ist nicht lesbar."
                : "QSO-Protokoll gelesen: " + qsoProtokoll.ProtokollId + ".",
            "Passendes QSO-Protokoll speichern oder Abnahme-Protokoll mit " +
            "korrekter QSO-Referenz neu erzeugen.",
            true);
        // Three values must agree: the QSO's own stored CRC, the CRC the acceptance recorded, and
        // the CRC recomputed from the QSO content. A tampered QSO fails the third comparison, and
        // a different but intact QSO fails the second.
        FuegePunktHinzu(
            punkte,
            "04",
            "QSO-CRC",
            qsoProtokoll is not null &&
                qsoProtokoll.ProtokollPruefsumme == protokoll.QsoProtokollPruefsumme &&
                qsoProtokoll.ProtokollPruefsumme == erwarteteQsoProtokollPruefsumme,
            qsoProtokoll is null
                ? $"Erwartete QSO-CRC {protokoll.QsoProtokollPruefsumme:X4}; " +
                    "kein QSO-Protokoll geladen."
                : $"QSO-CRC im Abnahme-Protokoll " +
                    $"{protokoll.QsoProtokollPruefsumme:X4}, QSO gelesen " +
                    $"{qsoProtokoll.ProtokollPruefsumme:X4}, berechnet " +
                    $"{erwarteteQsoProtokollPruefsumme:X4}.",
            "QSO-Protokoll und Abnahme-Protokoll als zusammengehöriges Paar " +
            "neu speichern.",
            true);
        // The order ID is compared leniently via TextGleich. The sequence number must match
        // exactly.
        FuegePunktHinzu(
            punkte,
            "05",
            "Auftrag und Sequenz",
            qsoProtokoll is not null &&
                TextGleich(qsoProtokoll.Auftragskennung, protokoll.Auftragskennung) &&
                qsoProtokoll.Sequenznummer == protokoll.Sequenznummer,
            qsoProtokoll is null
                ? $"Abnahme erwartet Auftrag {protokoll.Auftragskennung}, " +
                    $"Sequenz {protokoll.Sequenznummer}."
                : $"Abnahme Auftrag {protokoll.Auftragskennung}/Seq " +
                    $"{protokoll.Sequenznummer}; QSO Auftrag " +
                    $"{qsoProtokoll.Auftragskennung}/Seq " +
                    $"{qsoProtokoll.Sequenznummer}.",
            "Abnahme nur mit dem QSO-Protokoll desselben Testauftrags verwenden.",
            true);
        // Only the station pair is compared as trimmed, case-insensitive text. Frequency,
        // operating profile and mode must be equal values.
        FuegePunktHinzu(
            punkte,
            "06",
            "Stationen und Funkdaten",
            qsoProtokoll is not null &&
                TextGleich(qsoProtokoll.Stationspaar, protokoll.Stationspaar) &&
                qsoProtokoll.FrequenzHz == protokoll.FrequenzHz &&
                qsoProtokoll.Betriebsprofil == protokoll.Betriebsprofil &&
                qsoProtokoll.Modus == protokoll.Modus,
            qsoProtokoll is null
                ? $"Abnahme erwartet {protokoll.Stationspaar}, " +
                    $"{protokoll.FrequenzText}, {protokoll.ModusName}."
                : $"Abnahme {protokoll.Stationspaar}, {protokoll.FrequenzText}, " +
                    $"{protokoll.ModusName}; QSO {qsoProtokoll.Stationspaar}, " +
                    $"{qsoProtokoll.FrequenzText}, {qsoProtokoll.ModusName}.",
            "Stationen, Frequenz und Modus im QSO-Protokoll gegen die " +
            "Abnahme prüfen.",
            true);
        // The same conditions as the guards in Speichere are checked again, because the JSON may
        // have been altered after it was written.
        FuegePunktHinzu(
            punkte,
            "07",
            "Abnahmegrenzen",
            protokoll.AbnahmeBereit &&
                protokoll.QsoProtokollPflichtErfuellt &&
                protokoll.ProduktiverFb2TxGesperrt &&
                protokoll.AutomatikGesperrt &&
                protokoll.Punkte.Count > 0,
            $"Abnahme bereit {(protokoll.AbnahmeBereit ? "ja" : "nein")}, " +
            $"QSO-Pflicht {(protokoll.QsoProtokollPflichtErfuellt ? "erfüllt" : "offen")}, " +
            $"produktiver TX {(protokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen")}, " +
            $"Automatik {(protokoll.AutomatikGesperrt ? "gesperrt" : "offen")}, " +
            $"Prüfpunkte {protokoll.Punkte.Count}.",
            "Abnahme erst verwenden, wenn alle Grenzen grün und dokumentiert sind.",
            true);
        FuegePunktHinzu(
            punkte,
            "08",
            "QSO-Grenzen",
            qsoProtokoll is not null &&
                qsoProtokoll.QsoVollstaendig &&
                qsoProtokoll.ProduktiverFb2TxGesperrt &&
                qsoProtokoll.AutomatikGesperrt &&
                qsoProtokoll.Schritte.Count > 0,
            qsoProtokoll is null
                ? "Kein QSO-Protokoll für die Grenzprüfung geladen."
                : $"QSO vollständig {(qsoProtokoll.QsoVollstaendig ? "ja" : "nein")}, " +
                    $"produktiver TX " +
                    $"{(qsoProtokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen")}, " +
                    $"Automatik {(qsoProtokoll.AutomatikGesperrt ? "gesperrt" : "offen")}, " +
                    $"Schritte {qsoProtokoll.Schritte.Count}.",
            "QSO-Protokoll erst verwenden, wenn es vollständig und weiter " +
            "passiv begrenzt ist.",
            true);

        // Both the stored and the recomputed checksums are passed on, so callers can show the two
        // values side by side when they differ.
        return ErzeugePruefung(
            punkte,
            protokoll.ProtokollId,
            protokoll.QsoProtokollId,
            protokoll.ProtokollPruefsumme,
            erwarteteProtokollPruefsumme,
            protokoll.QsoProtokollPruefsumme,
            erwarteteQsoProtokollPruefsumme);
    }

    /// <summary>
    /// Each scenario calls Pruefe again, so the JSON is read once per scenario. If qsoProtokoll is
    /// null, the two altered-QSO scenarios are skipped and only three remain.
    /// </summary>
    public IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollPruefszenario> PruefeSzenarien(
        string jsonPfad,
        Fb2MvpQsoProtokoll qsoProtokoll)
    {
        // The scenario without a QSO protocol calls Pruefe with no QSO, so every QSO-dependent
        // point fails and the result must be Sperre.
        var szenarien = new List<Fb2MvpFeldtestAbnahmeProtokollPruefszenario>
        {
            ErzeugeSzenario(
                "Originalnachweis",
                "OK",
                Pruefe(jsonPfad, qsoProtokoll),
                "Der gespeicherte Nachweis muss ohne Abweichung verwendbar " +
                "sein."),
            ErzeugeSzenario(
                "QSO-Protokoll fehlt",
                "Sperre",
                Pruefe(jsonPfad),
                "Ein Abnahme-Protokoll ohne lesbares QSO-Protokoll muss " +
                "blockieren.")
        };
        if (qsoProtokoll is not null)
        {
            // Wraps to guarantee a different value: 65535 becomes 0 and 41 becomes 42.
            var gealtert = qsoProtokoll.Sequenznummer == ushort.MaxValue
                ? (ushort)0
                : (ushort)(qsoProtokoll.Sequenznummer + 1);
            var sequenzAbweichend = qsoProtokoll with
            {
                Sequenznummer = gealtert,
                ProtokollPruefsumme = 0
            };
            // The altered copy gets a checksum that fits its own content. It therefore looks like
            // a valid but different QSO protocol rather than a corrupted one.
            sequenzAbweichend = sequenzAbweichend with
            {
                ProtokollPruefsumme = BerechneQsoProtokollPruefsumme(sequenzAbweichend)
            };
            // Flipping the lowest bit changes only the stored CRC, so 0x1A2B becomes 0x1A2A. The
            // content stays identical, and the mismatch shows up at point 04.
            var crcAbweichend = qsoProtokoll with
            {
                ProtokollPruefsumme = (ushort)(qsoProtokoll.ProtokollPruefsumme ^ 1)
            };
            szenarien.Add(ErzeugeSzenario(
                "QSO-Sequenz abweichend",
                "Sperre",
                Pruefe(jsonPfad, sequenzAbweichend),
                "Ein QSO-Protokoll mit anderer Sequenz muss blockieren."));
            szenarien.Add(ErzeugeSzenario(
                "QSO-CRC abweichend",
                "Sperre",
                Pruefe(jsonPfad, crcAbweichend),
                "Ein QSO-Protokoll mit veränderter CRC muss blockieren."));
        }

        // This scenario reaches the expected Warnung only when all blocking points pass with the
        // real QSO protocol. Otherwise it reports Sperre and the scenario fails.
        szenarien.Add(ErzeugeSzenario(
            "HTML-Anlage fehlt",
            "Warnung",
            Pruefe(jsonPfad, qsoProtokoll, htmlAnlageVorhanden: false),
            "Eine fehlende HTML-Anlage muss warnen, aber die fachliche " +
            "JSON-/QSO-Konsistenz nicht blockieren."));
        return szenarien;
    }

    /// <summary>
    /// The stored checksum is zeroed before serializing, so the value does not depend on itself.
    /// Saving and checking therefore agree as long as the loaded record serializes to the same
    /// bytes.
    /// </summary>
    private static ushort BerechneProtokollPruefsumme(
        Fb2MvpFeldtestAbnahmeProtokoll protokoll)
    {
        var ohneCrc = protokoll with { ProtokollPruefsumme = 0 };
        var bytes = JsonSerializer.SerializeToUtf8Bytes(ohneCrc, JsonOptionen);
        return FunkbrueckePaketCodec.Crc16Ccitt(bytes);
    }

    /// <summary>
    /// Uses the same scheme as the acceptance checksum, applied to the QSO protocol. Its result is
    /// compared with the QSO's stored CRC at point 04.
    /// </summary>
    private static ushort BerechneQsoProtokollPruefsumme(Fb2MvpQsoProtokoll protokoll)
    {
        var ohneCrc = protokoll with { ProtokollPruefsumme = 0 };
        var bytes = JsonSerializer.SerializeToUtf8Bytes(ohneCrc, JsonOptionen);
        return FunkbrueckePaketCodec.Crc16Ccitt(bytes);
    }

    /// <summary>
    /// Counts the blocking and warning points in the check result and compares its status with the
    /// expected status, ignoring case. On a match the next action is a fixed confirmation.
    /// Otherwise the check result's own next action is used.
    /// </summary>
    private static Fb2MvpFeldtestAbnahmeProtokollPruefszenario ErzeugeSzenario(
        string name,
        string erwarteterStatus,
        Fb2MvpFeldtestAbnahmeProtokollPruefung pruefung,
        string ziel)
    {
        var sperren = pruefung.Punkte.Count(
            punkt => punkt.Status.Equals(
                "Sperre",
                StringComparison.OrdinalIgnoreCase));
        var warnungen = pruefung.Punkte.Count(
            punkt => punkt.Status.Equals(
                "Warnung",
                StringComparison.OrdinalIgnoreCase));
        var status = pruefung.Status.Equals(
            erwarteterStatus,
            StringComparison.OrdinalIgnoreCase);
        var ergebnis = status
            ? $"{ziel} Ergebnis {pruefung.Status}, Sperren {sperren}, " +
              $"Warnungen {warnungen}."
            : $"{ziel} Erwartet {erwarteterStatus}, gelesen {pruefung.Status}, " +
              $"Sperren {sperren}, Warnungen {warnungen}.";
        return new Fb2MvpFeldtestAbnahmeProtokollPruefszenario(
            name,
            erwarteterStatus,
            pruefung.Status,
            status,
            sperren,
            warnungen,
            ergebnis,
            status
                ? "Prüffall als Feldtestpaket-Sicherung übernehmen."
                : pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Maps a point to a status: passing gives OK, a failing blocking point gives Sperre, and a
    /// failing non-blocking point gives Warnung. The Blockierend flag is set only when a blocking
    /// point actually fails. Passing points replace the given next action with a standard text.
    /// </summary>
    private static void FuegePunktHinzu(
        List<Fb2MvpFeldtestAbnahmeProtokollPruefpunkt> punkte,
        string nummer,
        string bereich,
        bool istOk,
        string bewertung,
        string naechsteAktion,
        bool blockierend)
    {
        punkte.Add(new Fb2MvpFeldtestAbnahmeProtokollPruefpunkt(
            nummer,
            bereich,
            istOk ? "OK" : blockierend ? "Sperre" : "Warnung",
            bewertung,
            istOk ? "Nachweis übernehmen." : naechsteAktion,
            blockierend && !istOk));
    }

    /// <summary>
    /// Sperre outranks Warnung, which outranks OK. The Warnung texts mention the HTML file because
    /// point 02 is the only non-blocking check point.
    /// </summary>
    private static Fb2MvpFeldtestAbnahmeProtokollPruefung ErzeugePruefung(
        IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollPruefpunkt> punkte,
        string protokollId,
        string qsoProtokollId,
        ushort protokollPruefsumme,
        ushort erwarteteProtokollPruefsumme,
        ushort qsoProtokollPruefsumme,
        ushort erwarteteQsoProtokollPruefsumme)
    {
        var status = punkte.Any(
            punkt => punkt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase))
            ? "Sperre"
            : punkte.Any(
                punkt => punkt.Status.Equals(
                    "Warnung",
                    StringComparison.OrdinalIgnoreCase))
                ? "Warnung"
                : "OK";
        var zusammenfassung = status switch
        {
            "OK" =>
                "FB2-MVP-Abnahme-Protokoll passt zum QSO-Protokoll und ist als " +
                "Feldtestnachweis verwendbar.",
            "Warnung" =>
                "FB2-MVP-Abnahme-Protokoll ist fachlich konsistent, aber eine " +
                "ergänzende Anlage fehlt.",
            _ =>
                "FB2-MVP-Abnahme-Protokoll ist nicht verwendbar, bis die " +
                "blockierende Abweichung behoben ist."
        };
        var aktion = status switch
        {
            "OK" =>
                "Abnahme-Protokoll in Bericht, Export und Feldtestpaket übernehmen.",
            "Warnung" =>
                "Fehlende HTML-Anlage erneut erzeugen und Prüfung wiederholen.",
            _ =>
                "QSO-Protokoll und Abnahme-Protokoll zusammen neu erzeugen und " +
                "erneut prüfen."
        };
        return new Fb2MvpFeldtestAbnahmeProtokollPruefung(
            status,
            zusammenfassung,
            aktion,
            protokollId,
            qsoProtokollId,
            protokollPruefsumme,
            erwarteteProtokollPruefsumme,
            qsoProtokollPruefsumme,
            erwarteteQsoProtokollPruefsumme,
            punkte);
    }

    /// <summary>
    /// Two nulls are equal, but null and an empty string are not, because only the non-null side is
    /// trimmed into a string.
    /// </summary>
    private static bool TextGleich(string? links, string? rechts)
    {
        return string.Equals(
            links?.Trim(),
            rechts?.Trim(),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lowercases the value and replaces every character other than a letter, digit, hyphen or
    /// underscore with a hyphen. It then trims hyphens from both ends. Runs of hyphens are not
    /// collapsed, so "a  b" becomes "a--b". A value made only of symbols, such as "***", ends up
    /// empty and falls back to the default name. Unicode letters such as ü pass through unchanged.
    /// </summary>
    private static string BereinigeDateiname(string wert)
    {
        var bereinigt = new string(
            (string.IsNullOrWhiteSpace(wert)
                ? "fb2-mvp-abnahme-unbenannt"
                : wert.Trim().ToLowerInvariant())
            .Select(zeichen =>
                char.IsLetterOrDigit(zeichen) || zeichen is '-' or '_'
                    ? zeichen
                    : '-')
            .ToArray())
            .Trim('-');
        return string.IsNullOrWhiteSpace(bereinigt)
            ? "fb2-mvp-abnahme-unbenannt"
            : bereinigt;
    }

    /// <summary>
    /// The web defaults give camelCase property names and case-insensitive reading. Enums are
    /// written as names, and output is indented. All of these shape the bytes the checksums are
    /// computed over.
    /// </summary>
    private static JsonSerializerOptions ErzeugeJsonOptionen()
    {
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Builds the HTML report from the saved protocol. Every value taken from the protocol passes
    /// through Html before being inserted.
    /// </summary>
    private static string ErzeugeHtml(Fb2MvpFeldtestAbnahmeProtokoll protokoll)
    {
        var builder = new StringBuilder();
        // OK keeps the default green badge, Warnung adds the warning class, and any other status
        // text gets the blocking red class. The leading space separates the extra class from
        // "status" in the attribute.
        var statusKlasse = protokoll.Status.Equals(
            "OK",
            StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : protokoll.Status.Equals(
                "Warnung",
                StringComparison.OrdinalIgnoreCase)
                ? " warnung"
                : " sperre";
        builder.AppendLine("<!doctype html>");
        builder.AppendLine("<html lang=\"de\">");
        builder.AppendLine("<head>");
        builder.AppendLine("  <meta charset=\"utf-8\">");
        builder.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        builder.AppendLine($"  <title>FunkBrücke FB2-Abnahme {Html(protokoll.ProtokollId)}</title>");
        builder.AppendLine("  <style>");
        builder.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111817;color:#eef4f0;margin:0;padding:32px;line-height:1.45}");
        builder.AppendLine("    main{max-width:1080px;margin:0 auto}");
        builder.AppendLine("    h1,h2{margin:0 0 12px} h1{font-size:28px} h2{font-size:20px;margin-top:28px}");
        builder.AppendLine("    .kopf{border:1px solid #42504b;background:#202928;border-radius:8px;padding:18px;margin-bottom:18px}");
        builder.AppendLine("    .status{display:inline-block;border-radius:6px;padding:4px 10px;font-weight:700;background:#4dd0a8;color:#10211b}");
        builder.AppendLine("    .warnung{background:#f5b64a;color:#17130a}.sperre{background:#d95555;color:white}");
        builder.AppendLine("    table{width:100%;border-collapse:collapse;background:#202928;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
        builder.AppendLine("    th,td{padding:9px 10px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        builder.AppendLine("    dl{display:grid;grid-template-columns:230px 1fr;gap:8px 16px} dt{color:#b8c4bd} dd{margin:0}");
        builder.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        builder.AppendLine("  </style>");
        builder.AppendLine("</head>");
        builder.AppendLine("<body><main>");
        builder.AppendLine("  <section class=\"kopf\">");
        builder.AppendLine("    <h1>FunkBrücke FB2-MVP-Feldtest-Abnahme</h1>");
        builder.AppendLine($"    <p><span class=\"status{statusKlasse}\">{Html(protokoll.Status)} · Ampel {Html(protokoll.Ampel)}</span></p>");
        builder.AppendLine($"    <p>{Html(protokoll.Kurzfassung)}</p>");
        builder.AppendLine("  </section>");
        builder.AppendLine("  <h2>Abnahme-Daten</h2>");
        builder.AppendLine("  <dl>");
        SchreibeDefinition(builder, "Protokoll", protokoll.ProtokollId);
        // The time is converted to the local time zone of the machine writing the report. The JSON
        // keeps the original value.
        SchreibeDefinition(builder, "Zeit", protokoll.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        SchreibeDefinition(builder, "Software", protokoll.SoftwareVersion);
        SchreibeDefinition(builder, "Stationen", protokoll.Stationspaar);
        SchreibeDefinition(builder, "Frequenz", protokoll.FrequenzText);
        SchreibeDefinition(builder, "Profil", protokoll.Profil);
        SchreibeDefinition(builder, "Modus", protokoll.ModusName);
        SchreibeDefinition(builder, "Auftrag", protokoll.Auftragskennung);
        SchreibeDefinition(builder, "Sequenz", protokoll.Sequenznummer.ToString());
        SchreibeDefinition(builder, "Abnahme bereit", protokoll.AbnahmeBereit ? "ja" : "nein");
        // Written as four uppercase hex digits, so 2748 appears as "0ABC", matching the format
        // Pruefe uses in its messages.
        SchreibeDefinition(builder, "Protokoll-CRC", protokoll.ProtokollPruefsumme.ToString("X4"));
        builder.AppendLine("  </dl>");

        builder.AppendLine("  <h2>Pflichtnachweis QSO-Protokoll</h2>");
        builder.AppendLine("  <dl>");
        SchreibeDefinition(builder, "QSO-Protokoll", protokoll.QsoProtokollId);
        SchreibeDefinition(builder, "QSO-JSON", protokoll.QsoProtokollJsonPfad);
        SchreibeDefinition(builder, "QSO-HTML", protokoll.QsoProtokollHtmlPfad);
        SchreibeDefinition(builder, "QSO-CRC", protokoll.QsoProtokollPruefsumme.ToString("X4"));
        builder.AppendLine("  </dl>");

        builder.AppendLine("  <h2>Sicherheitsgrenzen</h2>");
        builder.AppendLine("  <dl>");
        SchreibeDefinition(builder, "QSO-Protokollpflicht", protokoll.QsoProtokollPflichtErfuellt ? "erfüllt" : "offen");
        SchreibeDefinition(builder, "Produktiver FB2-TX", protokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen");
        SchreibeDefinition(builder, "Automatik", protokoll.AutomatikGesperrt ? "gesperrt" : "offen");
        SchreibeDefinition(builder, "Nächste Aktion", protokoll.NaechsteAktion);
        builder.AppendLine("  </dl>");

        builder.AppendLine("  <h2>Prüfpunkte</h2>");
        builder.AppendLine("  <table><thead><tr><th>Nr.</th><th>Bereich</th><th>Status</th><th>Bewertung</th><th>Nächste Aktion</th><th>Blockierend</th></tr></thead><tbody>");
        // The rows follow the stored order of the check points, not the order Pruefe uses.
        foreach (var punkt in protokoll.Punkte)
        {
            builder.AppendLine($"    <tr><td>{Html(punkt.Nummer)}</td><td>{Html(punkt.Bereich)}</td><td>{Html(punkt.Status)}</td><td>{Html(punkt.Bewertung)}</td><td>{Html(punkt.NaechsteAktion)}</td><td>{(punkt.Blockierend ? "ja" : "nein")}</td></tr>");
        }

        builder.AppendLine("  </tbody></table>");
        builder.AppendLine("  <footer>© 2026 Max Mustermann, funker@beispiel.example</footer>");
        builder.AppendLine("</main></body></html>");
        return builder.ToString();
    }

    /// <summary>
    /// Both the label and the value are encoded, so protocol text containing markup characters
    /// cannot break the definition list.
    /// </summary>
    private static void SchreibeDefinition(StringBuilder html, string name, string wert)
    {
        html.AppendLine($"    <dt>{Html(name)}</dt><dd>{Html(wert)}</dd>");
    }

    /// <summary>
    /// Replaces characters such as &lt;, &gt; and &amp; with entities, so free text from the
    /// protocol stays text inside the report.
    /// </summary>
    private static string Html(string? wert)
    {
        return WebUtility.HtmlEncode(wert);
    }
}
