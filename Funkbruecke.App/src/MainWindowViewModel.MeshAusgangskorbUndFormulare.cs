/*
 * Covers several tasks of the main window view model: sending a heartbeat to the FB2L web map,
 * taking over station profiles received over mesh, loading, saving and showing the mesh outbox,
 * building form templates and form messages from editor text, keeping the own callsign consistent
 * across the UI, and building the saved profile from the UI fields. The outbox entry list
 * `_meshAusgangskorbEintraege` is the source of truth, and `MeshAusgangskorb` is a sorted view
 * rebuilt from it after each load and save. Loading the outbox at start also rebuilds per-chunk
 * file transfer status from the entries that carry file chunks. Storage and network failures are
 * caught and turned into status texts plus a diagnostic entry rather than rethrown. Form field
 * text and value text are parsed into keyed fields and values and then joined into a line-based
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Netz;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{

    /// <summary>
    /// Runs the send without blocking the UI and then hops to the UI thread for every property
    /// change. Any exception from the publisher becomes a failed result with status code 0, so the
    /// UI block below runs on success and on failure alike. Because of ConfigureAwait(false) the
    /// continuation may resume on a pool thread, which is why the bindable properties are only
    /// touched inside the dispatcher call.
    /// </summary>
    private async Task SendeFb2lWebHeartbeatAsync(
        Fb2lWebHeartbeat heartbeat,
        string ausloeser)
    {
        var endpunkt = ErmittleFb2lWebEndpunkt();
        Fb2lWebKartenSendeErgebnis ergebnis;

        try
        {
            // The ingest token is read from the environment at each send and handed to the
            // publisher unchanged.
            ergebnis = await _fb2lWebKartenPublisher.SendeAsync(
                heartbeat,
                endpunkt,
                Environment.GetEnvironmentVariable("FB2L_INGEST_TOKEN")).ConfigureAwait(false);
        }
        catch (Exception ausnahme)
        {
            ergebnis = new Fb2lWebKartenSendeErgebnis(
                Erfolgreich: false,
                Statuscode: 0,
                Meldung: "FB2L-Webkarte nicht gesendet: " + ausnahme.Message);
        }

        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The running flag is reset before AktualisiereFb2Lauffaehigkeit runs, so that method
            // sees the send as finished in both outcomes.
            _fb2lWebSendungLaeuft = false;
            Fb2lWebStatus = $"{ergebnis.Meldung} Ziel: {endpunkt.Host}; {heartbeat.Station.Rufzeichen}: {heartbeat.Links.Count} Link(s), {BeschreibeFb2lWebLinks(heartbeat)}. Auslöser: {ausloeser}.";
            AktualisiereFb2Lauffaehigkeit();
            FuegeDiagnoseHinzu("FB2L-Webkarte", ergebnis.Erfolgreich ? "OK" : "Fehler", Fb2lWebStatus);
        });
    }

    /// <summary>
    /// FB2L_WEB_HEARTBEAT_URL is used only when it parses as an absolute URI; an unset, empty or
    /// relative value such as "/heartbeat" falls back to Fb2lWebStandardEndpunkt.
    /// </summary>
    private static Uri ErmittleFb2lWebEndpunkt()
    {
        return Uri.TryCreate(
            Environment.GetEnvironmentVariable("FB2L_WEB_HEARTBEAT_URL"),
            UriKind.Absolute,
            out var endpunkt)
            ? endpunkt
            : Fb2lWebStandardEndpunkt;
    }

    /// <summary>
    /// Blank callsigns and the own callsign are ignored, so a received copy of the own profile is
    /// never stored among the remote ones.
    /// </summary>
    private void UebernehmeMeshStationsProfil(MeshStationsProfilKurzpaket profil, DateTimeOffset empfangenAm)
    {
        var rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(profil.Rufzeichen);
        if (string.IsNullOrWhiteSpace(rufzeichen) ||
            rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // When the sender gave no positive timestamp, the local receive time stands in for it.
        var aktualisiertUnix = profil.AktualisiertUnix > 0
            ? profil.AktualisiertUnix
            : empfangenAm.ToUnixTimeSeconds();
        // Text fields are trimmed, and validity is forced into 300..86400 seconds after zero or
        // negative values become 86400; for example 60 becomes 300, 200000 becomes 86400 and -5
        // becomes 86400.
        var normalisiert = profil with
        {
            Rufzeichen = rufzeichen,
            Locator = StationsProfilPruefung.NormalisiereLocator(profil.Locator),
            Name = profil.Name.Trim(),
            StandortQth = profil.StandortQth.Trim(),
            Trx = profil.Trx.Trim(),
            Antenne = profil.Antenne.Trim(),
            Zusatzangaben = profil.Zusatzangaben.Trim(),
            AktualisiertUnix = aktualisiertUnix,
            GueltigSekunden = Math.Clamp(
                profil.GueltigSekunden <= 0 ? 86400 : profil.GueltigSekunden,
                300,
                86400)
        };
        // The indexer replaces any earlier profile for the same callsign, so the last received
        // profile wins whatever its AktualisiertUnix.
        _meshStationsProfile[rufzeichen] = normalisiert;
        AktualisiereTeilnehmer(
            rufzeichen,
            "Mesh-Station",
            string.IsNullOrWhiteSpace(normalisiert.Locator) ? "Profil" : normalisiert.Locator,
            "jetzt");
        // The map data is persisted after every accepted profile.
        SpeichereMeshKartenDatenSicher(
            $"Stationsprofil von {rufzeichen} gespeichert.");
    }

    [RelayCommand]
    private void LoescheMeshKartenDaten()
    {
        try
        {
            _meshStationsProfile.Clear();
            _meshKartenSpeicher.Loesche();
            AktualisiereLokalesMeshStationsProfil(DateTimeOffset.UtcNow, true);
            MeshKartenStatus = "Mesh-Kartendaten gelöscht: empfangene Stationsprofile wurden entfernt; das eigene Profil wird bei der nächsten Bake wieder ausgesendet.";
            FuegeDiagnoseHinzu("Mesh-Karte", "Löschen", MeshKartenStatus);
        }
        catch (Exception ausnahme)
        {
            MeshKartenStatus = "Mesh-Kartendaten konnten nicht gelöscht werden: " + ausnahme.Message;
            FuegeDiagnoseHinzu("Mesh-Karte", "Fehler", ausnahme.Message);
        }
    }

    /// <summary>
    /// Replaces the in-memory outbox with the stored entries, rebuilds file transfer status from
    /// that fresh list and only then refreshes the outbox, send buffer and work list views. If
    /// LadeAlle throws after the Clear, the list stays empty and only the path and an error status
    /// are set.
    /// </summary>
    private void LadeMeshAusgangskorbBeimStart()
    {
        try
        {
            _meshAusgangskorbEintraege.Clear();
            _meshAusgangskorbEintraege.AddRange(_meshAusgangskorbSpeicher.LadeAlle());
            MeshAusgangskorbDateiPfad = _meshAusgangskorbSpeicher.DateiPfad;
            RekonstruiereMeshDateiStatusAusAusgangskorb();
            AktualisiereMeshAusgangskorbAnzeige();
            AktualisiereDateiSendePufferAnzeige();
            AktualisiereMeshDateiArbeitsliste();
            FuegeDiagnoseHinzu("Mesh-Ausgangskorb", "OK", MeshAusgangskorbStatus);
        }
        catch (Exception ausnahme)
        {
            MeshAusgangskorbDateiPfad = _meshAusgangskorbSpeicher.DateiPfad;
            MeshAusgangskorbStatus = "Mesh-Ausgangskorb konnte nicht geladen werden: " + ausnahme.Message;
            FuegeDiagnoseHinzu("Mesh-Ausgangskorb", "Fehler", ausnahme.Message);
        }
    }

    /// <summary>
    /// Records one packet observation per outbox entry of kind DateiChunk whose Weiterleitung
    /// decodes, keyed by PaketId, and refreshes each distinct file once. For example three chunks
    /// of one file and two of another give five packet entries, two display refreshes and the
    /// message "2 Datei(en)". The set ignores case, so file ids differing only in case are
    /// refreshed once.
    /// </summary>
    private void RekonstruiereMeshDateiStatusAusAusgangskorb()
    {
        var transferIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var eintrag in _meshAusgangskorbEintraege)
        {
            if (!eintrag.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase) ||
                !DateiMeshTransferCodec.VersucheDateiChunkDekodieren(eintrag.Weiterleitung, out var chunk, out _) ||
                chunk is null)
            {
                continue;
            }

            _meshDateiPakete[eintrag.PaketId] = new MeshDateiPaketBeobachtung(
                PaketId: eintrag.PaketId,
                DateiId: chunk.DateiId,
                Dateiname: chunk.Dateiname,
                ChunkIndex: chunk.ChunkIndex,
                ChunkAnzahl: chunk.ChunkAnzahl,
                ZielRufzeichen: eintrag.ZielRufzeichen,
                Status: eintrag.Status,
                Meldung: eintrag.LetzteMeldung);
            transferIds.Add(chunk.DateiId);
        }

        foreach (var dateiId in transferIds)
        {
            AktualisiereMeshDateiTransferAnzeige(dateiId);
        }

        // No diagnostic entry is written when no chunk entries were found.
        if (transferIds.Count > 0)
        {
            FuegeDiagnoseHinzu(
                "Mesh-Datei",
                "OK",
                $"Mesh-Datei-Status aus Ausgangskorb rekonstruiert: {transferIds.Count} Datei(en).");
        }
    }

    /// <summary>
    /// The whole list is written on each call; the views are refreshed only after a successful
    /// save, while a failure leaves them as they were and sets an error status.
    /// </summary>
    private void SpeichereMeshAusgangskorbSicher(string meldung)
    {
        try
        {
            _meshAusgangskorbSpeicher.Speichere(_meshAusgangskorbEintraege);
            MeshAusgangskorbDateiPfad = _meshAusgangskorbSpeicher.DateiPfad;
            MeshAusgangskorbStatus = meldung;
            AktualisiereMeshAusgangskorbAnzeige();
            AktualisiereDateiSendePufferAnzeige();
            AktualisiereMeshDateiArbeitsliste();
        }
        catch (Exception ausnahme)
        {
            MeshAusgangskorbStatus = "Mesh-Ausgangskorb konnte nicht gespeichert werden: " + ausnahme.Message;
            FuegeDiagnoseHinzu("Mesh-Ausgangskorb", "Fehler", ausnahme.Message);
        }
    }

    /// <summary>
    /// Rebuilds all rows from scratch and then restores the selection by PaketId, because Clear
    /// drops the previously selected row object.
    /// </summary>
    private void AktualisiereMeshAusgangskorbAnzeige()
    {
        var ausgewaehltePaketId = AusgewaehlterMeshAusgangskorb?.PaketId;
        MeshAusgangskorb.Clear();

        var jetzt = DateTimeOffset.UtcNow;
        // false sorts before true, so open entries come first, then failed ones, then delivered
        // ones, each group by earliest next attempt; open at 10:05, failed, delivered, open at
        // 10:01 gives 10:01, 10:05, failed, delivered.
        var sortiert = _meshAusgangskorbEintraege
            .OrderBy(eintrag => eintrag.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase))
            .ThenBy(eintrag => eintrag.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase))
            .ThenBy(eintrag => eintrag.NaechsterVersuchAb);
        foreach (var eintrag in sortiert)
        {
            MeshAusgangskorb.Add(new MeshAusgangskorbZeile(
                PaketId: eintrag.PaketId,
                Ziel: eintrag.ZielRufzeichen,
                NaechsterHop: eintrag.LetzterNaechsterHop,
                Status: eintrag.Status,
                Versuche: $"{eintrag.Sendeversuche}/{eintrag.MaximaleSendeversuche}",
                NaechsterVersuch: FormatiereNaechstenMeshVersuch(eintrag, jetzt),
                Meldung: eintrag.LetzteMeldung));
        }

        // The selection becomes null when the earlier selection was blank or its packet is no
        // longer in the list.
        AusgewaehlterMeshAusgangskorb = MeshAusgangskorb.FirstOrDefault(zeile =>
            !string.IsNullOrWhiteSpace(ausgewaehltePaketId) &&
            zeile.PaketId.Equals(ausgewaehltePaketId, StringComparison.OrdinalIgnoreCase));

        // Open entries are counted with MeshAusgangskorbRegeln.IstOffen, and the status wording
        // switches when that count is zero.
        var offen = _meshAusgangskorbEintraege.Count(MeshAusgangskorbRegeln.IstOffen);
        MeshAusgangskorbDateiPfad = _meshAusgangskorbSpeicher.DateiPfad;
        MeshAusgangskorbStatus = offen == 0
            ? $"Mesh-Ausgangskorb leer: {_meshAusgangskorbEintraege.Count} gespeicherte Zustellhistorie(n)."
            : $"Mesh-Ausgangskorb: {offen} offene Zustellung(en), {_meshAusgangskorbEintraege.Count} gespeichert.";

        // The restart check and the FB2 mesh live status are recomputed on every refresh, so they
        // follow each load and save.
        var neustartPruefung = ErzeugeMeshNeustartPruefung();
        MeshNeustartStatus = $"{neustartPruefung.Status}: {neustartPruefung.Kurzfassung} Nächster Schritt: {neustartPruefung.NaechsteAktion}";
        AktualisiereFb2MeshLiveStatusAusAusgangskorb();
    }

    /// <summary>
    /// Delivered entries show their local delivery time when known, failed ones show "gestoppt",
    /// and others show the remaining wait rounded up to whole seconds; 2.1 s left gives "in 3 s",
    /// and zero or a past time gives "jetzt fällig".
    /// </summary>
    private static string FormatiereNaechstenMeshVersuch(
        MeshAusgangskorbEintrag eintrag,
        DateTimeOffset jetzt)
    {
        if (eintrag.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase))
        {
            return eintrag.ZugestelltAm is { } zugestelltAm
                ? $"zugestellt {zugestelltAm.ToLocalTime():HH:mm:ss}"
                : "zugestellt";
        }

        if (eintrag.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase))
        {
            return "gestoppt";
        }

        var rest = eintrag.NaechsterVersuchAb - jetzt;
        return rest <= TimeSpan.Zero
            ? "jetzt fällig"
            : $"in {Math.Ceiling(rest.TotalSeconds)} s";
    }

    /// <summary>
    /// Linear, case-insensitive search returning the first matching index or -1; FindeFormularIndex
    /// below works the same on Formulare.
    /// </summary>
    private int FindeMakroIndex(string name)
    {
        for (var i = 0; i < Makros.Count; i++)
        {
            if (Makros[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private int FindeFormularIndex(string name)
    {
        for (var i = 0; i < Formulare.Count; i++)
        {
            if (Formulare[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Placeholders match case-insensitively, so "{Rufzeichen}" is replaced too, and date and time
    /// come from one local clock read so they agree. Each Replace works on the result of the
    /// previous one, so a substituted value that itself contains a later placeholder such as
    /// "{zeit}" gets replaced as well.
    /// </summary>
    private string ErsetzeMakroPlatzhalter(string text)
    {
        var jetzt = DateTime.Now;
        return text
            .Replace("{rufzeichen}", EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            .Replace("{leitstation}", LeitstationRufzeichen, StringComparison.OrdinalIgnoreCase)
            .Replace("{frequenz}", FrequenzAnzeige, StringComparison.OrdinalIgnoreCase)
            .Replace("{datum}", jetzt.ToString("yyyy-MM-dd"), StringComparison.OrdinalIgnoreCase)
            .Replace("{zeit}", jetzt.ToString("HH:mm"), StringComparison.OrdinalIgnoreCase)
            .Replace("{profil}", ProfilName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blank name and category get defaults; when the field text yields no fields, the selected
    /// form's fields are used, else one mandatory multiline "text" field. The normalised values are
    /// written back into the editor, where mandatory fields show a trailing '*', for example
    /// "Name*, Ort".
    /// </summary>
    private FormularVorlage ErzeugeFormularVorlageAusEditor()
    {
        var name = string.IsNullOrWhiteSpace(FormularName)
            ? "Formular"
            : FormularName.Trim();
        var kategorie = string.IsNullOrWhiteSpace(FormularKategorie)
            ? "Nachricht"
            : FormularKategorie.Trim();
        var felder = ErzeugeFormularFelder(FormularFelderText).ToArray();
        if (felder.Length == 0)
        {
            felder = AusgewaehltesFormular?.Vorlage.Felder.ToArray() ??
                [new FormularFeld("text", "Text", "Mehrzeilig", true)];
        }

        FormularName = name;
        FormularKategorie = kategorie;
        FormularFelderText = string.Join(", ", felder.Select(feld => feld.Pflichtfeld
            ? feld.Bezeichnung + "*"
            : feld.Bezeichnung));

        return new FormularVorlage(name, kategorie, felder);
    }

    /// <summary>
    /// Splits on comma, semicolon and line breaks, and a trailing '*' marks a mandatory field.
    /// "Name*, Ort; *" yields "Name" (key "name", mandatory) and "Ort" (optional); the lone "*" is
    /// dropped because its label is empty. The method is a lazy iterator, so nothing is parsed
    /// until the caller enumerates it.
    /// </summary>
    private static IEnumerable<FormularFeld> ErzeugeFormularFelder(string felderText)
    {
        var felder = felderText.Split(
            [',', ';', '\n', '\r'],
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var roh in felder)
        {
            var pflichtfeld = roh.EndsWith('*');
            var bezeichnung = roh.Trim().TrimEnd('*').Trim();
            if (!string.IsNullOrWhiteSpace(bezeichnung))
            {
                yield return new FormularFeld(
                    ErzeugeSchluessel(bezeichnung),
                    bezeichnung,
                    "Text",
                    pflichtfeld);
            }
        }
    }

    /// <summary>
    /// Lowercases, turns every non-letter and non-digit into '-', then collapses runs and trims
    /// dashes at the ends: "  Straße &amp; Nr. " becomes "straße-nr" and "!!!" becomes "feld".
    /// char.IsLetterOrDigit is Unicode-aware, so umlauts and ß stay.
    /// </summary>
    private static string ErzeugeSchluessel(string text)
    {
        var zeichen = text.Trim().ToLowerInvariant().Select(zeichen =>
            char.IsLetterOrDigit(zeichen) ? zeichen : '-').ToArray();
        var schluessel = string.Join(
            '-',
            new string(zeichen).Split('-', StringSplitOptions.RemoveEmptyEntries));
        return string.IsNullOrWhiteSpace(schluessel) ? "feld" : schluessel;
    }

    /// <summary>
    /// Uppercases and keeps only letters, digits and '/', so "x1yz/p " becomes "X1YZ/P". The
    /// fallback is taken when the input is blank or nothing survives, and it is returned as given,
    /// without being cleaned.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen, string fallback)
    {
        var quelle = string.IsNullOrWhiteSpace(rufzeichen) ? fallback : rufzeichen.Trim();
        var bereinigt = new StringBuilder();
        foreach (var zeichen in quelle.ToUpperInvariant())
        {
            if (char.IsLetterOrDigit(zeichen) || zeichen is '/')
            {
                bereinigt.Append(zeichen);
            }
        }

        return bereinigt.Length == 0 ? fallback : bereinigt.ToString();
    }

    /// <summary>
    /// Updates the header line, swaps the old own callsign in two editable default texts, moves the
    /// own participant row to the new callsign, and then refreshes the dependent status displays. A
    /// null previous callsign is normalised to StandardEigenesRufzeichen.
    /// </summary>
    private void AktualisiereStationskennungAusProfil(string? vorherigesRufzeichen = null)
    {
        var neuesRufzeichen = EigenesRufzeichen;
        var alteKennung = NormalisiereRufzeichen(vorherigesRufzeichen, StandardEigenesRufzeichen);
        var locator = StationsProfilPruefung.NormalisiereLocator(StationsLocator);
        var qth = string.IsNullOrWhiteSpace(StationsQth) ? "QTH offen" : StationsQth.Trim();

        Stationskopf = $"{neuesRufzeichen} · {(string.IsNullOrWhiteSpace(locator) ? "Locator offen" : locator)} · {qth}";
        FeldtestBerichtBeteiligteStationen = ErsetzeEigenesRufzeichenInStandardtext(
            FeldtestBerichtBeteiligteStationen,
            alteKennung,
            neuesRufzeichen,
            $"{neuesRufzeichen}, N1CALL");
        FeldteamTeilnehmerBestaetigung = ErsetzeEigenesRufzeichenInStandardtext(
            FeldteamTeilnehmerBestaetigung,
            alteKennung,
            neuesRufzeichen,
            $"{neuesRufzeichen} bestätigt Station A; N1CALL bestätigt Station B.");
        // The old row is removed before AktualisiereTeilnehmer adds the new one, so the own
        // station is not listed under both the old and the new callsign.
        EntferneAlteEigeneTeilnehmerzeile(alteKennung, neuesRufzeichen);
        AktualisiereTeilnehmer(
            neuesRufzeichen,
            "Eigene Station",
            FormatiereStationsTeilnehmerStatus(),
            "jetzt");
        AktualisiereStationsprofilStatus();
        AktualisiereEinfachSendefreigabe();
        AktualisiereEinfachQsoLage();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    /// <summary>
    /// The status joins the validation message with a mesh address hint. The local mesh profile is
    /// republished with false as the second argument while the start reload is running, and with
    /// true otherwise.
    /// </summary>
    private void AktualisiereStationsprofilStatus()
    {
        var bewertung = StationsProfilPruefung.Bewerte(ErzeugeStationsProfilAusOberflaeche());
        var hinweisAufMeshAdresse = bewertung.IstGueltig
            ? "Mesh nutzt dieses Rufzeichen als Adresse."
            : "Stationsdaten prüfen; Mesh-Adresse ist das Rufzeichen.";
        StationsProfilStatus = bewertung.Meldung + " " + hinweisAufMeshAdresse;
        AktualisiereLokalesMeshStationsProfil(DateTimeOffset.UtcNow, !_startNachladungLaeuft);
        AktualisiereStatusKachel(
            "Station",
            string.IsNullOrWhiteSpace(bewertung.NormalisiertesRufzeichen) ? "offen" : bewertung.NormalisiertesRufzeichen,
            bewertung.IstGueltig
                ? bewertung.NormalisierterLocator + " · Mesh-Adresse"
                : "Profil prüfen");
    }

    /// <summary>
    /// Automatic identification is always reported as active, and the audio text lists both
    /// devices, showing "offen" for a missing one or "Audio offen" when both are missing.
    /// </summary>
    private StationsProfil ErzeugeStationsProfilAusOberflaeche()
    {
        return new StationsProfil(
            Rufzeichen: EigenesRufzeichen,
            OperatorName: OperatorName.Trim(),
            Standort: StationsQth.Trim(),
            Locator: StationsProfilPruefung.NormalisiereLocator(StationsLocator),
            GeraeteProfil: StationsTrxBeschreibung.Trim(),
            AudioProfil: AusgewaehlterAudioEingang is null && AusgewaehlterAudioAusgang is null
                ? "Audio offen"
                : $"Eingang {AusgewaehlterAudioEingang?.AnzeigeName ?? "offen"}, Ausgang {AusgewaehlterAudioAusgang?.AnzeigeName ?? "offen"}",
            AntennenProfil: StationsAntenneBeschreibung.Trim(),
            AutomatischeKennungAktiv: true,
            Zusatzangaben: StationsZusatzangaben.Trim());
    }

    /// <summary>
    /// The locator part is left out when it normalises to blank, which gives "Mesh-Adresse, QTH
    /// offen" when neither is set.
    /// </summary>
    private string FormatiereStationsTeilnehmerStatus()
    {
        var locator = StationsProfilPruefung.NormalisiereLocator(StationsLocator);
        var qth = string.IsNullOrWhiteSpace(StationsQth) ? "QTH offen" : StationsQth.Trim();
        return string.IsNullOrWhiteSpace(locator)
            ? "Mesh-Adresse, " + qth
            : $"Mesh-Adresse, {locator}, {qth}";
    }

    /// <summary>
    /// Checks in order: blank text gives the fallback; text containing the old callsign gets it
    /// replaced; else a default callsign different from the new one is replaced; else the text is
    /// unchanged. For example "ABC bestätigt" with old ABC and new XYZ becomes "XYZ bestätigt".
    /// </summary>
    private static string ErsetzeEigenesRufzeichenInStandardtext(
        string text,
        string altesRufzeichen,
        string neuesRufzeichen,
        string fallback)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return fallback;
        }

        if (!string.IsNullOrWhiteSpace(altesRufzeichen) &&
            text.Contains(altesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return text.Replace(altesRufzeichen, neuesRufzeichen, StringComparison.OrdinalIgnoreCase);
        }

        if (!StandardEigenesRufzeichen.Equals(neuesRufzeichen, StringComparison.OrdinalIgnoreCase) &&
            text.Contains(StandardEigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return text.Replace(StandardEigenesRufzeichen, neuesRufzeichen, StringComparison.OrdinalIgnoreCase);
        }

        return text;
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not skip the element after a removed one, and removes
    /// only rows with role "Eigene Station", leaving remote stations with the same callsign.
    /// </summary>
    private void EntferneAlteEigeneTeilnehmerzeile(string altesRufzeichen, string neuesRufzeichen)
    {
        if (altesRufzeichen.Equals(neuesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        for (var i = Teilnehmer.Count - 1; i >= 0; i--)
        {
            if (Teilnehmer[i].Rufzeichen.Equals(altesRufzeichen, StringComparison.OrdinalIgnoreCase) &&
                Teilnehmer[i].Rolle.Equals("Eigene Station", StringComparison.OrdinalIgnoreCase))
            {
                Teilnehmer.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Produces one "key=" line per field, the same format that LeseFormularWerte reads back.
    /// </summary>
    private static string ErzeugeLeereFormularWerte(FormularVorlage formular)
    {
        return string.Join(
            Environment.NewLine,
            formular.Felder.Select(feld => feld.Schluessel + "="));
    }

    /// <summary>
    /// Creates the receive folder when it is missing; when the cleaned name already exists, a local
    /// timestamp down to seconds is added before the extension, e.g. "bericht.txt" becomes
    /// "bericht-20XX0101-120000.txt" in form. The full path written is returned.
    /// </summary>
    private static string SpeichereEmpfangeneDatei(string dateiname, byte[] daten)
    {
        var ordner = Path.Combine(
            ErmittleDatenOrdner(),
            "empfangene-dateien");
        Directory.CreateDirectory(ordner);

        var sicherName = BereinigeDateiname(dateiname);
        var ziel = Path.Combine(ordner, sicherName);
        if (File.Exists(ziel))
        {
            var name = Path.GetFileNameWithoutExtension(sicherName);
            var erweiterung = Path.GetExtension(sicherName);
            var zeitstempel = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            ziel = Path.Combine(ordner, $"{name}-{zeitstempel}{erweiterung}");
        }

        File.WriteAllBytes(ziel, daten);
        return ziel;
    }

    /// <summary>
    /// Path.GetFileName drops any directory part, so "../x/a.txt" becomes "a.txt", and characters
    /// invalid in file names become '-'. A blank input or result falls back to
    /// "funkbruecke-datei.bin".
    /// </summary>
    private static string BereinigeDateiname(string dateiname)
    {
        var sicher = string.IsNullOrWhiteSpace(dateiname)
            ? "funkbruecke-datei.bin"
            : Path.GetFileName(dateiname.Trim());
        foreach (var zeichen in Path.GetInvalidFileNameChars())
        {
            sicher = sicher.Replace(zeichen, '-');
        }

        return string.IsNullOrWhiteSpace(sicher)
            ? "funkbruecke-datei.bin"
            : sicher;
    }

    private static string ErmittleFb2ZweiInstanzenOrdner()
    {
        return Path.Combine(ErmittleDatenOrdner(), "fb2-direkt", "zwei-instanzen");
    }

    /// <summary>
    /// After normalising, '/' and any other non-letter or non-digit becomes '-' and dashes at the
    /// ends are trimmed, so "x1yz/p" gives "X1YZ-P".
    /// </summary>
    private static string BereinigeRufzeichenFuerDateiname(string rufzeichen)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen, "STATION");
        var ausgabe = new StringBuilder();
        foreach (var zeichen in normalisiert)
        {
            ausgabe.Append(char.IsLetterOrDigit(zeichen) ? zeichen : '-');
        }

        return ausgabe.ToString().Trim('-');
    }

    /// <summary>
    /// Updates a row in place when DateiId and Richtung both match case-insensitively, keeping its
    /// position. Because the row object is replaced, a selection pointing at the old row is moved
    /// to the new one.
    /// </summary>
    private void AktualisiereDateiTransfer(DateiTransferZeile zeile)
    {
        var istAusgewaehlt = AusgewaehlterDateiTransfer is { } ausgewaehlt &&
            ausgewaehlt.DateiId.Equals(zeile.DateiId, StringComparison.OrdinalIgnoreCase) &&
            ausgewaehlt.Richtung.Equals(zeile.Richtung, StringComparison.OrdinalIgnoreCase);

        for (var i = 0; i < DateiTransfers.Count; i++)
        {
            var vorhanden = DateiTransfers[i];
            if (!vorhanden.DateiId.Equals(zeile.DateiId, StringComparison.OrdinalIgnoreCase) ||
                !vorhanden.Richtung.Equals(zeile.Richtung, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            DateiTransfers[i] = zeile;
            if (istAusgewaehlt)
            {
                AusgewaehlterDateiTransfer = zeile;
            }

            return;
        }

        // New transfers go to the top, and the oldest rows at the bottom are dropped beyond 40.
        // An existing selection is kept.
        DateiTransfers.Insert(0, zeile);
        AusgewaehlterDateiTransfer ??= zeile;
        while (DateiTransfers.Count > 40)
        {
            DateiTransfers.RemoveAt(DateiTransfers.Count - 1);
        }
    }

    /// <summary>
    /// Returns a whole percentage clamped to 0..100, and 0 for a zero or negative denominator: 1 of
    /// 3 gives 33, and 5 of 4 gives 100. Math.Round rounds halves to even, so 1 of 8 (12.5) gives
    /// 12.
    /// </summary>
    private static int BerechneProzent(int zaehler, int nenner)
    {
        return nenner <= 0
            ? 0
            : (int)Math.Clamp(Math.Round(zaehler / (double)nenner * 100d), 0d, 100d);
    }

    /// <summary>
    /// Indices are zero-based internally and shown one-based: [0, 2] becomes "1, 3", and an empty
    /// list becomes "-".
    /// </summary>
    private static string FormatiereChunkListe(IReadOnlyList<int> chunkIndizes)
    {
        return chunkIndizes.Count == 0
            ? "-"
            : string.Join(", ", chunkIndizes.Select(index => (index + 1).ToString()));
    }

    /// <summary>
    /// Builds header lines and then one "label: value" line per field, with values looked up by
    /// field key. Missing or blank optional fields are left out, and blank mandatory fields are
    /// written as "offen".
    /// </summary>
    private string ErzeugeFormularNachricht()
    {
        var formular = ErzeugeFormularVorlageAusEditor();
        var werte = LeseFormularWerte();
        var zeilen = new List<string>
        {
            "FORMULAR " + formular.Name,
            "Kategorie: " + formular.Kategorie,
            "Von: " + EigenesRufzeichen,
            "An: N1CALL",
            $"Zeit: {DateTime.Now:yyyy-MM-dd HH:mm}"
        };

        foreach (var feld in formular.Felder)
        {
            if (!werte.TryGetValue(feld.Schluessel, out var wert))
            {
                wert = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(wert))
            {
                if (!feld.Pflichtfeld)
                {
                    continue;
                }

                wert = "offen";
            }

            zeilen.Add(feld.Bezeichnung + ": " + wert.Trim());
        }

        return string.Join(Environment.NewLine, zeilen);
    }

    /// <summary>
    /// Reads "key=value" or "key: value" lines; '=' is preferred and ':' is used only when there is
    /// no '='. A line starting with its separator is skipped because the index is 0. Keys pass
    /// through ErzeugeSchluessel, so "Straße &amp; Nr: 5" matches field key "straße-nr", and "Zeit:
    /// 10:30" splits at the first ':' into "zeit" and "10:30". A later line with the same key
    /// overwrites an earlier one.
    /// </summary>
    private Dictionary<string, string> LeseFormularWerte()
    {
        var werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var zeile in FormularWerteText.Split(
                     ['\n', '\r'],
                     StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var getrenntAt = zeile.IndexOf('=');
            if (getrenntAt < 0)
            {
                getrenntAt = zeile.IndexOf(':');
            }

            if (getrenntAt <= 0)
            {
                continue;
            }

            var schluessel = ErzeugeSchluessel(zeile[..getrenntAt]);
            var wert = zeile[(getrenntAt + 1)..].Trim();
            werte[schluessel] = wert;
        }

        return werte;
    }

    /// <summary>
    /// A null result means nothing is stored, and the defaults stay active; read or apply errors
    /// are reported and do not stop the start.
    /// </summary>
    private void LadeProfilBeimStart()
    {
        try
        {
            var profil = _profilSpeicher.Lade();
            if (profil is null)
            {
                ProfilStatus = "Kein gespeichertes Profil vorhanden; Standardwerte sind aktiv.";
                return;
            }

            UebernehmeProfil(profil, "Profil beim Start geladen.");
        }
        catch (Exception ausnahme)
        {
            ProfilStatus = "Profilstart übersprungen: " + ausnahme.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ausnahme.Message);
        }
    }

    /// <summary>
    /// A blank profile name is replaced by a default and written back to the UI. The schema version
    /// is fixed at 1, and a blank transceiver description is stored with a default text.
    /// </summary>
    private FunkbrueckeProfil ErzeugeProfilAusOberflaeche()
    {
        var profilName = string.IsNullOrWhiteSpace(ProfilName)
            ? "Standardprofil N0CALL"
            : ProfilName.Trim();
        ProfilName = profilName;
        return new FunkbrueckeProfil(
            SchemaVersion: 1,
            ProfilName: profilName,
            EigenesRufzeichen: EigenesRufzeichen,
            LeitstationRufzeichen: LeitstationRufzeichen,
            CatPort: AusgewaehlterCatPort,
            CatBaudrate: AusgewaehlteBaudrate,
            FrequenzEingabe: FrequenzEingabe,
            SendeleistungWatt: SendeleistungWatt,
            MaximaleProfilLeistungWatt: MaximaleProfilLeistungWatt,
            MaximaleSendezeitSekunden: MaximaleSendezeitSekunden,
            PttSperreBeiWarnung: PttSperreBeiWarnung,
            FrequenzwarnungAktiv: FrequenzwarnungAktiv,
            AudioProfilPruefungAktiv: AudioProfilPruefungAktiv,
            AudioEingangNummer: AusgewaehlterAudioEingang?.Nummer,
            AudioAusgangNummer: AusgewaehlterAudioAusgang?.Nummer,
            AudioGain: AudioGain,
            WasserfallAnzeigeGain: WasserfallAnzeigeGain,
            AudioAgcAktiv: AudioAgcAktiv,
            LiveZweiFskRxAktiv: LiveZweiFskRxAktiv,
            LiveRxPufferSekunden: LiveRxPufferSekunden,
            ModemBaudrate: ModemBaudrate,
            MarkFrequenzHz: MarkFrequenzHz,
            SpaceFrequenzHz: SpaceFrequenzHz,
            RxFrequenzSuchbereichHz: RxFrequenzSuchbereichHz,
            RxFrequenzSuchschrittHz: RxFrequenzSuchschrittHz,
            ArqTimeoutSekunden: ArqTimeoutSekunden,
            ArqMaximaleWiederholungen: ArqMaximaleWiederholungen,
            ArqAutomatischAktiv: ArqAutomatischAktiv,
            SendemotorEchtePttFreigegeben: SendemotorEchtePttFreigegeben,
            MeshBakeIntervallMinuten: MeshBakeIntervallMinuten,
            MeshTtlMinuten: MeshTtlMinuten,
            MeshMaximaleHops: MeshMaximaleHops,
            MeshDuplikatMerkerMinuten: MeshDuplikatMerkerMinuten,
            MeshLinkAlterMinuten: MeshLinkAlterMinuten,
            MeshAusgangskorbWiederholMinuten: MeshAusgangskorbWiederholMinuten,
            MeshAusgangskorbMaximaleSendeversuche: MeshAusgangskorbMaximaleSendeversuche,
            Fb2Betriebsprofil: ErmittleFb2Betriebsprofil(),
            OperatorName: OperatorName.Trim(),
            StationsLocator: StationsProfilPruefung.NormalisiereLocator(StationsLocator),
            StationsStandortQth: StationsQth.Trim(),
            StationsTrxBeschreibung: string.IsNullOrWhiteSpace(StationsTrxBeschreibung)
                ? "Yaesu FT-991A"
                : StationsTrxBeschreibung.Trim(),
            StationsAntennenBeschreibung: StationsAntenneBeschreibung.Trim(),
            StationsZusatzangaben: StationsZusatzangaben.Trim());
    }
}
