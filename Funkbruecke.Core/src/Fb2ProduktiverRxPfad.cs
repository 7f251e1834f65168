/*
 * Turns a received frame and the receive pipeline's result into one assessment of which productive
 * follow-ups apply, without touching any medium. Bewerte derives the monitor, chat, auto-reply and
 * mesh flags. It asks BestimmeAktion for a single action in priority order, builds a five-point
 * checklist through Punkt, and packs all of it with summary texts into one
 * Fb2ProduktiverRxPfadBewertung. The class holds no state.
 */
using System;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet den produktiven FB2-Empfangspfad ohne Medienzugriff:
/// jeder gültige Rahmen bleibt im Monitor sichtbar, Chat bleibt auf Nutzposten beschränkt,
/// automatische Antwort und Mesh hängen nur an bereits geprüften Folgeentscheidungen.
/// </summary>
public static class Fb2ProduktiverRxPfad
{
    /// <summary>
    /// Throws ArgumentNullException when either argument is null; the pipeline's Detail is appended
    /// to the summary, and its NaechsteAktion is passed on only when the path counts as coupled.
    /// </summary>
    public static Fb2ProduktiverRxPfadBewertung Bewerte(
        Fb2Rahmen rahmen,
        Fb2RxPipelineErgebnis pipeline)
    {
        ArgumentNullException.ThrowIfNull(rahmen);
        ArgumentNullException.ThrowIfNull(pipeline);

        // Auto-reply and mesh are considered only for Paket frames, so any other kind, such as
        // Steuerung, never produces either even when the pipeline requests it.
        var datenrahmen = rahmen.Kopf.Art == Fb2RahmenArt.Paket;
        var monitor = pipeline.SollImMonitorAnzeigen;
        var chat = pipeline.SollImHauptchatAnzeigen;
        // Example: a new Paket frame addressed to this station, not an echo, with direct-QSO
        // handling requested, yields true; the same frame with IstDuplikat set yields false.
        var autoAntwort = datenrahmen && pipeline.SollDirektQsoVerarbeiten &&
                          pipeline.IstDirektAnUns && !pipeline.IstDuplikat && !pipeline.IstEigenesEcho;
        var mesh = datenrahmen && pipeline.SollMeshPruefen && !pipeline.IstDuplikat && !pipeline.IstEigenesEcho;
        var aktion = BestimmeAktion(rahmen, pipeline, chat, autoAntwort, mesh);
        // Coupled means a new frame for which the pipeline requests a direct-QSO or mesh
        // follow-up; frame kind and echo are not consulted here, so it can be true while
        // autoAntwort and mesh are both false.
        var gekoppelt = !pipeline.IstDuplikat && (pipeline.SollDirektQsoVerarbeiten || pipeline.SollMeshPruefen);
        var punkte = new[]
        {
            Punkt("01", "Monitor", monitor, $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}; jeder empfangene FB2-Rahmen bleibt im Monitor sichtbar.", "Monitorereignis schreiben."),
            Punkt("02", "Duplikatschutz", !pipeline.IstDuplikat, pipeline.IstDuplikat ? "Rahmen wurde bereits übernommen und wird nicht erneut verarbeitet." : "Rahmen ist neu und darf in die passende Verarbeitung gehen.", "Duplikat nur protokollieren."),
            Punkt("03", "Hauptchat", chat, chat ? "Rahmen ist an diese Station oder an ALLE gerichtet und darf im Chat erscheinen." : "Rahmen bleibt aus dem Chat heraus; fremde Ziele gehören nur in Monitor/Mesh.", "Nur eigene Nachrichten, eigene TX und ALLE im Hauptchat anzeigen."),
            Punkt("04", "Auto-Antwort", autoAntwort, autoAntwort ? "Direktes FB2-Paket an diese Station darf OK/Wiederholen über die Warteschlange vorbereiten." : "Keine automatische Direktantwort für Echo, Rundruf, fremdes Ziel, Steuerrahmen oder Duplikat.", "Antwort nur für direktes neues Paket an das eigene Rufzeichen vorbereiten."),
            Punkt("05", "Mesh", mesh, mesh ? "Fremdes Ziel wird als möglicher Mesh-Hop geprüft." : "Kein produktiver Mesh-Hop aus diesem Rahmen.", "Mesh-Weiterleitung nur nach Freigabe, Route und Feldnachweis einreihen.")
        };

        // The headline text checks coupled first, then duplicate, and otherwise reports plain
        // observation.
        return new Fb2ProduktiverRxPfadBewertung(
            gekoppelt,
            monitor, chat, autoAntwort, mesh, aktion,
            gekoppelt ? "FB2-RX-Pfad produktiv gekoppelt." :
                pipeline.IstDuplikat ? "FB2-RX-Pfad protokolliert Duplikat ohne erneute Verarbeitung." : "FB2-RX-Pfad beobachtet ohne produktive Folgeaktion.",
            $"Aktion {aktion}, Monitor {(monitor ? "ja" : "nein")}, Chat {(chat ? "ja" : "nein")}, Auto-Antwort {(autoAntwort ? "ja" : "nein")}, Mesh {(mesh ? "ja" : "nein")}. {pipeline.Detail}",
            gekoppelt ? pipeline.NaechsteAktion : "RX weiterlaufen lassen und weitere Rahmen im Monitor protokollieren.",
            punkte);
    }

    private static Fb2ProduktiverRxAktion BestimmeAktion(
        Fb2Rahmen rahmen,
        Fb2RxPipelineErgebnis pipeline,
        bool chat,
        bool autoAntwort,
        bool mesh)
    {
        // Checks run in a fixed priority: duplicate beats echo, echo beats Steuerung, and a mesh
        // hop wins over auto-reply, so reordering changes the reported action for frames that
        // match several cases.
        if (pipeline.IstDuplikat) return Fb2ProduktiverRxAktion.Duplikat;
        if (pipeline.IstEigenesEcho) return Fb2ProduktiverRxAktion.EigenesEcho;
        if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung) return Fb2ProduktiverRxAktion.SteuerungZuordnen;
        if (mesh) return Fb2ProduktiverRxAktion.MeshPruefen;
        if (autoAntwort) return Fb2ProduktiverRxAktion.ChatUndAutoAntwort;
        if (chat) return Fb2ProduktiverRxAktion.Chat;
        return Fb2ProduktiverRxAktion.NurMonitor;
    }

    /// <summary>
    /// A passed point shows OK with 'Keine Aktion nötig.'; a failed point shows Aus with the given
    /// remedy.
    /// </summary>
    private static Fb2ProduktiverRxPfadPunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
        => new(nummer, bereich, ok ? "OK" : "Aus", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
}
