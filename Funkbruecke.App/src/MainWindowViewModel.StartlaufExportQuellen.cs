/*
 * Builds export entries for the field-test beta follow-up and start-run steps. Each private method
 * calls its matching details producer on this view model and flattens that object's item list into
 * one text line. It then returns a FunkbrueckeFeldtestExportQuelle holding a fixed label, the
 * details' status and summary, that detail line, and the next action. The methods read no fields
 * directly, call none of each other and can run in any order; each result only mirrors what its
 * producer returns at that moment. Items are joined with " · ", their numbers are zero-padded to
 * two digits, and flags become German words.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using IOPath = System.IO.Path;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Turns the live feedback details into one export entry: the target case, package,
    /// observation, proof and deviation come first, then the success flag, then every item.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveRueckfuehrungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung();
        // The "00" format pads but never shortens: Nummer 7 gives "07", 12 stays "12", and 105
        // stays "105". Each item carries its source, target value, check rule and adoption text,
        // so this part can grow long.
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.ZielFeld} {punkt.Status}: Quelle {punkt.Quelle}, Ziel {punkt.Zielwert}, Regel {punkt.Pruefregel}, Text {punkt.Uebernahmetext}"));
        // The constructor arguments keep the same order in every method here: label, status,
        // summary, detail line, next action. A false ErfolgBestaetigt is exported as "offen", not
        // as a negative word.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.32-Folgebeleg-Feldlauf-Live-Rückführung", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · Beobachtung {details.Beobachtung} · Nachweis {details.Nachweis} · Abweichung {details.Abweichung} · Erfolg {(details.ErfolgBestaetigt ? "bestätigt" : "offen")} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the live adoption step, where each field shows its old and new value next to the
    /// check rule.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveUebernahmeExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme();
        // string.Join on an empty Felder list returns an empty string, so the detail line then
        // ends with a bare " · ".
        var punkte = string.Join(" · ", details.Felder.Select(feld => $"{feld.Nummer:00} {feld.ZielFeld} {feld.Status}: bisher {feld.BisherigerWert}, neu {feld.NeuerWert}, Regel {feld.Pruefregel}"));
        // KannFelderBefuellen picks "befüllbar" or "gesperrt". The warning and blocking counts are
        // copied as given and are not recounted from Felder.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.35-Folgebeleg-Feldlauf-Live-Übernahme", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · Felder {(details.KannFelderBefuellen ? "befüllbar" : "gesperrt")} · Warnfelder {details.Warnfelder} · blockierend {details.BlockierendeFelder} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the live storage check, pairing each check point's finding with its expectation.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveSpeicherpruefungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung();
        var punkte = string.Join(" · ", details.Pruefpunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}, Erwartung {punkt.Erwartung}"));
        // Speicherbereit and KannDirektSpeichern are rendered separately, so "speicherbereit ja"
        // may stand next to "direkt speichern nein".
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.38-Folgebeleg-Feldlauf-Live-Speicherprüfung", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · speicherbereit {(details.Speicherbereit ? "ja" : "nein")} · direkt speichern {(details.KannDirektSpeichern ? "ja" : "nein")} · offen {details.OffenePunkte} · blockierend {details.BlockierendePunkte} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the live final reconciliation, listing each check point with the proof tied to its
    /// finding.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveAbschlussabgleichExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich();
        var punkte = string.Join(" · ", details.Pruefpunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}, Nachweis {punkt.Nachweis}"));
        // The closing flag reads "bereit" or "gesperrt". The stored-result flag shows whether a
        // saved result was present when the details were built.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.41-Folgebeleg-Feldlauf-Live-Abschlussabgleich", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · Abschluss {(details.AbschlussBereit ? "bereit" : "gesperrt")} · gespeichert {(details.GespeichertesErgebnisVorhanden ? "ja" : "nein")} · offen {details.OffenePunkte} · blockierend {details.BlockierendePunkte} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the live retry order, which also puts each item's priority in front of its target.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveNachversuchauftragExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Prioritaet} {punkt.Ziel} {punkt.Status}: {punkt.Grund}, Nachweisziel {punkt.Nachweisziel}"));
        // NachversuchNoetig and FeldlaufAbschliessbar are separate inputs, and this line shows
        // both as given without checking them against each other.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.44-Folgebeleg-Feldlauf-Live-Nachversuchauftrag", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · Nachversuch {(details.NachversuchNoetig ? "nötig" : "nicht nötig")} · abschließbar {(details.FeldlaufAbschliessbar ? "ja" : "nein")} · offen {details.OffenePunkte} · blockierend {details.BlockierendePunkte} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the retry tick list. Its label names the completion check, not the tick list, so the
    /// label and the producer differ in wording here.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste();
        // Each item carries six text parts, from the target input field to the proof target, which
        // makes this the longest item format in the file.
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Prioritaet} {punkt.Ziel} {punkt.Abhakstatus}: Ziel-Feld {punkt.ZielEingabefeld}, {punkt.Grund}, Text {punkt.VorbereiteterText}, Merkmale {punkt.Pflichtmerkmale}, Prüfung {punkt.Erledigungspruefung}, Nachweisziel {punkt.Nachweisziel}"));
        // The progress ratio is built from two counters: ErledigtePunkte 3 and AnzahlPunkte 5 give
        // "erledigt 3/5". Neither counter is compared with the Punkte list.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.47-Folgebeleg-Feldlauf-Live-Nachversuch-Erledigungsprüfung", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · erledigt {details.ErledigtePunkte}/{details.AnzahlPunkte} · offen {details.OffenePunkte} · blockierend {details.BlockierendePunkte} · Abschluss neu prüfen {(details.AbschlussNeuPruefen ? "ja" : "nein")} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the post-retry check of the closing run. Each point names its own next action, apart
    /// from the overall NaechsteAktion passed last.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}, nächste Aktion {punkt.NaechsteAktion}"));
        // AbschlusslaufNoetig gives "neu nötig" or "nicht nötig", and AbschlusslaufFreigegeben
        // gives "ja" or "nein".
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.48-Folgebeleg-Feldlauf-Live-Nachversuch-Abschlussnachprüfung", details.Status, details.Kurzfassung, $"{details.ZielMehrstationsfall} · Paket {details.PaketId} · Abschlusslauf {(details.AbschlusslaufNoetig ? "neu nötig" : "nicht nötig")} · freigegeben {(details.AbschlusslaufFreigegeben ? "ja" : "nein")} · blockierend {details.BlockierendePunkte} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// From here on the start-run entries drop the target-case and package prefix. This one starts
    /// its detail line with four readiness flags.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufPaketExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufPaket();
        // Each step shows whether it blocks, so a reader can spot the blocking steps without the
        // summary.
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Schritt}: {punkt.Status}, blockierend {(punkt.Blockierend ? "ja" : "nein")}, {punkt.NaechsteAktion}"));
        // The TX/RX, retry and export flags use "offen" for false. Only the start flag uses "ja"
        // or "nein".
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.53-Feldversuch-Startlauf-Paket", details.Status, details.Kurzfassung, $"Start frei {(details.FeldlaufDarfStarten ? "ja" : "nein")} · TX/RX {(details.EchterTxRxHandgriffBereit ? "bereit" : "offen")} · Nachversuch {(details.NachversuchGekoppelt ? "gekoppelt" : "offen")} · Export {(details.ExportAbgabebereit ? "bereit" : "offen")} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the start-run checklist, giving each phase's status and whether it can already be
    /// ticked off.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufChecklisteExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufCheckliste();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase}: {punkt.Status}, abhakbereit {(punkt.Abhakbereit ? "ja" : "nein")}, {punkt.NaechsteAktion}"));
        // The ratio counts points that can be ticked off: AbhakbereitePunkte 4 with AnzahlPunkte 6
        // gives "abhakbereit 4/6".
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.54-Feldversuch-Startlauf-Checkliste", details.Status, details.Kurzfassung, $"Startklar {(details.ChecklisteStartklar ? "ja" : "nein")} · abhakbereit {details.AbhakbereitePunkte}/{details.AnzahlPunkte} · blockierend {details.BlockierendePunkte} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// The only method besides the handover order that builds no item list: the protocol details
    /// already carry a finished line.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufProtokollExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufProtokoll();
        // Protokollzeile goes in unchanged as the detail line, so its format is set wholly by the
        // details producer.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.55-Feldversuch-Startlauf-Protokoll", details.Status, details.Kurzfassung, details.Protokollzeile, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the proof reconciliation, placing the handover hint between the readiness flag and
    /// the area list.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufNachweisabgleichExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufNachweisabgleich();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, blockierend {(punkt.Blockierend ? "ja" : "nein")}, {punkt.NaechsteAktion}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.56-Feldversuch-Startlauf-Nachweisabgleich", details.Status, details.Kurzfassung, $"Abgabebereit {(details.NachweisAbgabebereit ? "ja" : "nein")} · {details.Abgabehinweis} · {punkte}", details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the handover order as one prepared reading line plus the place where the result is
    /// to be filed.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufAbgabeauftragExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufAbgabeauftrag();
        // Joined with plain concatenation, so the " · Ablage: " marker appears even when the
        // filing hint is empty.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.57-Feldversuch-Startlauf-Abgabeauftrag", details.Status, details.Kurzfassung, details.Vorlesezeile + " · Ablage: " + details.Ablagehinweis, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the feedback order, listing each form field with its status and the feedback
    /// expected for it.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufRueckmeldeauftragExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Feld}: {punkt.Status}, {punkt.Rueckmeldung}"));
        // The prepared feedback line comes first and the items follow after " · ". With no items
        // the line ends in that separator.
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.58-Feldversuch-Startlauf-Rückmeldeauftrag", details.Status, details.Kurzfassung, details.Rueckmeldezeile + " · " + punkte, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the capture form, listing each field with its status, whether it is required, and an
    /// example entry.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufErfassungsbogenExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufErfassungsbogen();
        // Unlike the other lists, each field here gets a yes/no required marker and a sample
        // value.
        var felder = string.Join(" · ", details.Felder.Select(feld => $"{feld.Nummer:00} {feld.Feld}: {feld.Status}, Pflichtfeld {(feld.Pflichtfeld ? "ja" : "nein")}, Beispiel {feld.Beispiel}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.59-Feldversuch-Startlauf-Erfassungsbogen", details.Status, details.Kurzfassung, details.Formularzeile + " · " + felder, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the capture check: the prepared check line followed by each area's status and
    /// finding.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufErfassungspruefungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufErfassungspruefung();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.60-Feldversuch-Startlauf-Erfassungsprüfung", details.Status, details.Kurzfassung, details.Pruefzeile + " · " + punkte, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the adoption aid, listing each target with the proof it requires.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufUebernahmehilfeExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmehilfe();
        var ziele = string.Join(" · ", details.Ziele.Select(ziel => $"{ziel.Nummer:00} {ziel.Ziel}: {ziel.Status}, {ziel.Pflichtnachweis}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.61-Feldversuch-Startlauf-Übernahmehilfe", details.Status, details.Kurzfassung, details.Uebernahmezeile + " · " + ziele, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the adoption check, giving each target's status and finding after the prepared check
    /// line.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufUebernahmepruefungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmepruefung();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Ziel}: {punkt.Status}, {punkt.Befund}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.62-Feldversuch-Startlauf-Übernahmeprüfung", details.Status, details.Kurzfassung, details.Pruefzeile + " · " + punkte, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the adoption order, listing each task with its status and required proof.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufUebernahmeauftragExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag();
        var aufgaben = string.Join(" · ", details.Aufgaben.Select(aufgabe => $"{aufgabe.Nummer:00} {aufgabe.Aufgabe}: {aufgabe.Status}, {aufgabe.Pflichtnachweis}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.63-Feldversuch-Startlauf-Übernahmeauftrag", details.Status, details.Kurzfassung, details.Auftragszeile + " · " + aufgaben, details.NaechsteAktion);
    }

    /// <summary>
    /// Exports the adoption feedback, listing each area with its status and required proof after
    /// the prepared feedback line.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchStartlaufUebernahmerueckmeldungExportQuelle()
    {
        var details = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung();
        var punkte = string.Join(" · ", details.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich}: {punkt.Status}, {punkt.Pflichtnachweis}"));
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle("v0.9.64-Feldversuch-Startlauf-Übernahmerückmeldung", details.Status, details.Kurzfassung, details.Rueckmeldezeile + " · " + punkte, details.NaechsteAktion);
    }

}
