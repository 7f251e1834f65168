/*
 * Turns a series of FB2 MVP follow-up evidence results into uniform export sources
 * (FunkbrueckeFeldtestExportQuelle). Most methods call the matching ErzeugeFeldtestBetaFolgebeleg…
 * builder with null and flatten its Punkte into one text joined by " · ". They then pass a fixed
 * label, the status, the short summary, a detail line and the next action positionally to the
 * export source. The artifact-store method derives its own status from the artifact evidence
 * instead. The artifact-check method reads from the shared _fb2MvpArtefaktSpeicher and falls back
 * to a warning source when nothing is stored. The methods keep no state between calls, so they can
 * be called in any order.
 */
using System.Linq;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Export source for the audio/PTT check; its detail line is the Freigabezeile followed by
    /// every check point.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpAudioPttPruefungExportQuelle()
    {
        // The builder's only argument is null here; how it treats null is decided inside that
        // builder.
        var bilanz = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung(null);
        // The "00" format pads the number to two digits, so point 3 with Bereich "PTT" and Status
        // "OK" starts as "03 PTT OK: …". With an empty Punkte list the join yields "", and the
        // detail line then ends in a bare " · ".
        var pruefpunkte = string.Join(" · ", bilanz.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        // The constructor arguments are positional: label, status, short summary, detail line,
        // next action. Swapping two strings compiles but files text under the wrong field.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.74-Folgebeleg-FB2-MVP-Audio-/PTT-Prüfung",
            bilanz.Status,
            bilanz.Kurzfassung,
            $"{bilanz.Freigabezeile} · {pruefpunkte}",
            bilanz.NaechsteAktion);
    }

    /// <summary>
    /// Same pattern as the audio/PTT source, but the detail line starts with the output path line
    /// (Pfadzeile).
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpAudioAusgabepfadExportQuelle()
    {
        var audioausgabepfad = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(null);
        var pruefpunkte = string.Join(" · ", audioausgabepfad.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.86/v0.9.87-Folgebeleg-FB2-MVP-Audio-Ausgabepfad",
            audioausgabepfad.Status,
            audioausgabepfad.Kurzfassung,
            $"{audioausgabepfad.Pfadzeile} · {pruefpunkte}",
            audioausgabepfad.NaechsteAktion);
    }

    /// <summary>
    /// Test-audio preparation source; the detail line leads with Testaudiozeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpTestaudioVorbereitungExportQuelle()
    {
        var testaudioVorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung(null);
        var pruefpunkte = string.Join(" · ", testaudioVorbereitung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.88-Folgebeleg-FB2-MVP-Testaudio-Vorbereitung",
            testaudioVorbereitung.Status,
            testaudioVorbereitung.Kurzfassung,
            $"{testaudioVorbereitung.Testaudiozeile} · {pruefpunkte}",
            testaudioVorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Audio tone/loopback source; the detail line leads with the lab line (Laborzeile).
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpAudioLoopbackExportQuelle()
    {
        var audioLoopback = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioLoopback(null);
        var pruefpunkte = string.Join(" · ", audioLoopback.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.75-Folgebeleg-FB2-MVP-Audioton/Loopback",
            audioLoopback.Status,
            audioLoopback.Kurzfassung,
            $"{audioLoopback.Laborzeile} · {pruefpunkte}",
            audioLoopback.NaechsteAktion);
    }

    /// <summary>
    /// Sample buffer / RX return source; the detail line leads with Pufferzeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpSamplepufferExportQuelle()
    {
        var samplepuffer = ErzeugeFeldtestBetaFolgebelegFb2MvpSamplepuffer(null);
        var pruefpunkte = string.Join(" · ", samplepuffer.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.76-Folgebeleg-FB2-MVP-Samplepuffer/RX-Rücklauf",
            samplepuffer.Status,
            samplepuffer.Kurzfassung,
            $"{samplepuffer.Pufferzeile} · {pruefpunkte}",
            samplepuffer.NaechsteAktion);
    }

    /// <summary>
    /// RX lab event source; the detail line leads with Ereigniszeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpRxLaborereignisExportQuelle()
    {
        var rxLaborereignis = ErzeugeFeldtestBetaFolgebelegFb2MvpRxLaborereignis(null);
        var pruefpunkte = string.Join(" · ", rxLaborereignis.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.77-Folgebeleg-FB2-MVP-RX-Laborereignis",
            rxLaborereignis.Status,
            rxLaborereignis.Kurzfassung,
            $"{rxLaborereignis.Ereigniszeile} · {pruefpunkte}",
            rxLaborereignis.NaechsteAktion);
    }

    /// <summary>
    /// Artifact evidence source; the detail line leads with Artefaktzeile. The artifact-store
    /// source below reuses the same builder.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpArtefaktbelegExportQuelle()
    {
        var artefaktbeleg = ErzeugeFeldtestBetaFolgebelegFb2MvpArtefaktbeleg(null);
        var pruefpunkte = string.Join(" · ", artefaktbeleg.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.78-Folgebeleg-FB2-MVP-Artefaktbeleg",
            artefaktbeleg.Status,
            artefaktbeleg.Kurzfassung,
            $"{artefaktbeleg.Artefaktzeile} · {pruefpunkte}",
            artefaktbeleg.NaechsteAktion);
    }

    /// <summary>
    /// Unlike the sources around it, this one does not copy the builder's status. It maps
    /// ArtefaktBereit to "OK" or "Sperre" and writes its own summary and detail text.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpArtefaktSpeicherExportQuelle()
    {
        var artefaktbeleg = ErzeugeFeldtestBetaFolgebelegFb2MvpArtefaktbeleg(null);
        // Both later branches compare against the literal "OK", so a change to this literal must
        // be made in all three places.
        var status = artefaktbeleg.ArtefaktBereit ? "OK" : "Sperre";
        var kurzfassung = status == "OK"
            ? $"lokaler JSON-/WAV-Artefaktspeicher bereit für {artefaktbeleg.Ereigniskennung}"
            : "Artefaktspeicher wartet auf bereiten FB2-MVP-Artefaktbeleg.";
        // N0 inserts group separators according to the current culture: 48000 samples become
        // "48,000" under English and "48.000" under German settings. X4 prints upper-case hex
        // padded to four digits, so a checksum of 418 shows as "01A2".
        var pruefpunkte =
            $"Ordner {_fb2MvpArtefaktSpeicher.Ordner} · JSON {artefaktbeleg.JsonDateiname} · WAV {artefaktbeleg.WavDateiname} · Samples {artefaktbeleg.SampleAnzahl:N0} · Artefakt-CRC {artefaktbeleg.ArtefaktPruefsumme:X4} · Metadaten-CRC {artefaktbeleg.MetadatenPruefsumme:X4} · Keine PTT, keine Wiedergabe, keine Mesh-Weiterleitung.";
        // When blocked, the artifact evidence's own next action is passed on unchanged, so the
        // user sees why the artifact is not ready.
        var naechsteAktion = status == "OK"
            ? "Gespeicherte Artefakte im Test-Tab prüfen und später mit echter RX-Wiederanalyse verbinden."
            : artefaktbeleg.NaechsteAktion;

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.79-Folgebeleg-FB2-MVP-Artefaktspeicher",
            status,
            kurzfassung,
            pruefpunkte,
            naechsteAktion);
    }

    /// <summary>
    /// Works on stored data rather than on a builder result. The label is the same on both paths,
    /// so an export consumer sees one source whether or not an artifact exists.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpArtefaktPruefungExportQuelle()
    {
        // Requests the store's overview with the argument 1 and takes its first entry.
        // FirstOrDefault gives null when the overview is empty, which triggers the warning below.
        var letzterEintrag = _fb2MvpArtefaktSpeicher.LadeUebersicht(1).FirstOrDefault();
        if (letzterEintrag is null)
        {
            // The early return with status "Warnung" keeps the null entry away from
            // ErzeugeWiederanalyseBilanz. It still names the storage folder, so the user knows
            // where to look.
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.82/v0.9.89-Folgebeleg-FB2-MVP-Artefaktprüfung/Soll-Ist",
                "Warnung",
                "Noch kein gespeichertes FB2-MVP-JSON-/WAV-Artefakt verfügbar.",
                $"Ordner {_fb2MvpArtefaktSpeicher.Ordner} · keine Wiedergabe, keine PTT.",
                "FB2-MVP-Artefakt erzeugen, laden und die Prüfbilanz wiederholen.");
        }

        // Re-analyses the JSON file referenced by the loaded entry and returns a target/actual
        // balance.
        var bilanz = _fb2MvpArtefaktSpeicher.ErzeugeWiederanalyseBilanz(letzterEintrag.JsonPfad);
        // Each row becomes "Prüfpunkt Bewertung: Erwartet/Gelesen", for example "Samples OK:
        // 48000/48000". Mismatches are therefore visible in the text itself.
        var pruefpunkte = string.Join(" · ", bilanz.Zeilen.Select(zeile => $"{zeile.Pruefpunkt} {zeile.Bewertung}: {zeile.Erwartet}/{zeile.Gelesen}"));
        // The balance checksum is added to the summary in the same X4 hex form as the artifact
        // checksums.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.82/v0.9.89-Folgebeleg-FB2-MVP-Artefaktprüfung/Soll-Ist",
            bilanz.Status,
            $"{bilanz.Kurzfassung} Bilanz-CRC {bilanz.BilanzPruefsumme:X4}.",
            $"Artefakt {bilanz.Ereigniskennung} · Prüfpunkte {bilanz.Pruefpunkte} · Abweichungen {bilanz.Abweichungen} · {pruefpunkte} · keine Wiedergabe, keine PTT, keine Mesh-Weiterleitung.",
            bilanz.NaechsteAktion);
    }

    /// <summary>
    /// Test-run guidance source; its points have Handgriff and Erwartung instead of Bereich and
    /// Freigabe, so the row format differs.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpTestlaufFuehrungExportQuelle()
    {
        var testlaufFuehrung = ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(null);
        // Rows read "Nummer Handgriff Status: Erwartung …, Nachweis …".
        var pruefpunkte = string.Join(" · ", testlaufFuehrung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Handgriff} {punkt.Status}: Erwartung {punkt.Erwartung}, Nachweis {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.90-Folgebeleg-FB2-MVP-Testlauf-Führung",
            testlaufFuehrung.Status,
            testlaufFuehrung.Kurzfassung,
            $"{testlaufFuehrung.Fuehrungszeile} · {pruefpunkte}",
            testlaufFuehrung.NaechsteAktion);
    }

    /// <summary>
    /// Runnability plan source; the detail line leads with Planzeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpLauffaehigkeitsplanExportQuelle()
    {
        var lauffaehigkeitsplan = ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplan(null);
        // Plan points carry Stufe, Ziel and Sicherheitsgrenze, so each row shows the stage's goal
        // next to its limit.
        var pruefpunkte = string.Join(" · ", lauffaehigkeitsplan.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Stufe} {punkt.Status}: Ziel {punkt.Ziel}, Grenze {punkt.Sicherheitsgrenze}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.91-Folgebeleg-FB2-MVP-Lauffähigkeitsplan",
            lauffaehigkeitsplan.Status,
            lauffaehigkeitsplan.Kurzfassung,
            $"{lauffaehigkeitsplan.Planzeile} · {pruefpunkte}",
            lauffaehigkeitsplan.NaechsteAktion);
    }

    /// <summary>
    /// Single-test release mask source; its builder takes two arguments, and both are null here.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpEinzeltestFreigabeExportQuelle()
    {
        var einzeltestFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpEinzeltestFreigabe(null, null);
        // From here on, rows use the short form "Nummer Bereich Status: Nachweis", without a
        // separate release field.
        var pruefpunkte = string.Join(" · ", einzeltestFreigabe.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.92-Folgebeleg-FB2-MVP-Einzeltest-Freigabemaske",
            einzeltestFreigabe.Status,
            einzeltestFreigabe.Kurzfassung,
            $"{einzeltestFreigabe.Freigabezeile} · {pruefpunkte}",
            einzeltestFreigabe.NaechsteAktion);
    }

    /// <summary>
    /// Audio test-output preparation source; the detail line leads with Ausgabezeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungExportQuelle()
    {
        var audioTestausgabeVorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(null);
        var pruefpunkte = string.Join(" · ", audioTestausgabeVorbereitung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.93-Folgebeleg-FB2-MVP-Audio-Testausgabe-Vorbereitung",
            audioTestausgabeVorbereitung.Status,
            audioTestausgabeVorbereitung.Kurzfassung,
            $"{audioTestausgabeVorbereitung.Ausgabezeile} · {pruefpunkte}",
            audioTestausgabeVorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Local audio output source; it also starts its detail line with an Ausgabezeile, taken from a
    /// different builder result.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpLokaleAudioausgabeExportQuelle()
    {
        var lokaleAusgabe = ErzeugeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(null);
        var pruefpunkte = string.Join(" · ", lokaleAusgabe.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.94-Folgebeleg-FB2-MVP-Lokale-Audioausgabe",
            lokaleAusgabe.Status,
            lokaleAusgabe.Kurzfassung,
            $"{lokaleAusgabe.Ausgabezeile} · {pruefpunkte}",
            lokaleAusgabe.NaechsteAktion);
    }

    /// <summary>
    /// Device loopback capture source; the detail line leads with Loopbackzeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungExportQuelle()
    {
        var loopbackErfassung = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(null);
        var pruefpunkte = string.Join(" · ", loopbackErfassung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.95-Folgebeleg-FB2-MVP-Geräte-Loopback-Erfassung",
            loopbackErfassung.Status,
            loopbackErfassung.Kurzfassung,
            $"{loopbackErfassung.Loopbackzeile} · {pruefpunkte}",
            loopbackErfassung.NaechsteAktion);
    }

    /// <summary>
    /// RX detection over loopback source; the detail line leads with Erkennungszeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpRxErkennungLoopbackExportQuelle()
    {
        var erkennungLoopback = ErzeugeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(null);
        var pruefpunkte = string.Join(" · ", erkennungLoopback.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.96-Folgebeleg-FB2-MVP-RX-Erkennung-Loopback",
            erkennungLoopback.Status,
            erkennungLoopback.Kurzfassung,
            $"{erkennungLoopback.Erkennungszeile} · {pruefpunkte}",
            erkennungLoopback.NaechsteAktion);
    }

    /// <summary>
    /// Runnability traffic-light source; the status passed on is the builder's Status, and the
    /// detail line leads with Ampelzeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpLauffaehigkeitsampelExportQuelle()
    {
        var ampel = ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampel(null);
        var pruefpunkte = string.Join(" · ", ampel.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.97-Folgebeleg-FB2-MVP-Lauffähigkeitsampel",
            ampel.Status,
            ampel.Kurzfassung,
            $"{ampel.Ampelzeile} · {pruefpunkte}",
            ampel.NaechsteAktion);
    }

    /// <summary>
    /// Test-run diagnosis source; the detail line leads with Diagnosezeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpTestlaufDiagnoseExportQuelle()
    {
        var diagnose = ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(null);
        var pruefpunkte = string.Join(" · ", diagnose.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.98-Folgebeleg-FB2-MVP-Testlaufdiagnose",
            diagnose.Status,
            diagnose.Kurzfassung,
            $"{diagnose.Diagnosezeile} · {pruefpunkte}",
            diagnose.NaechsteAktion);
    }

    /// <summary>
    /// Audio input capture source; the detail line leads with Capturezeile.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpAudioeingangErfassungExportQuelle()
    {
        var erfassung = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(null);
        var pruefpunkte = string.Join(" · ", erfassung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.99-Folgebeleg-FB2-MVP-Audioeingang-Erfassung",
            erfassung.Status,
            erfassung.Kurzfassung,
            $"{erfassung.Capturezeile} · {pruefpunkte}",
            erfassung.NaechsteAktion);
    }
}
