/*
 * Classifies each received FB2 frame against this station's callsign and remembers recent frames
 * so that repeats are recognised as duplicates. Pruefe normalises the callsigns, builds a key
 * through ErzeugeSchluessel, checks that key and records it via Merke. It then returns the first
 * matching outcome among duplicate, own echo, direct or broadcast, and foreign target. The
 * duplicate memory lives in the instance and spans calls, so receivers that should share duplicate
 * detection must use the same instance.
 */
using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet empfangene FB2-Rahmen für die App-Anbindung.
/// Der Merker ist bewusst ohne Singleton: App/UI kann einen eigenen Zustand halten.
/// </summary>
public sealed class Fb2RxPipelineMerker
{
    private readonly int _maximaleRahmen;
    private readonly Queue<string> _reihenfolge = new();
    /// <summary>
    /// The set answers duplicate lookups and the queue keeps insertion order so the oldest key can
    /// be evicted; Merke adds and removes keys in both together, so they hold the same keys.
    /// </summary>
    private readonly HashSet<string> _bekannteRahmen = new(StringComparer.OrdinalIgnoreCase);

    public Fb2RxPipelineMerker(int maximaleRahmen = 128)
    {
        // Example: 1000 becomes 512, 0 becomes 8, and the default stays 128.
        _maximaleRahmen = Math.Clamp(maximaleRahmen, 8, 512);
    }

    public Fb2RxPipelineErgebnis Pruefe(Fb2Rahmen rahmen, string eigenesRufzeichen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);

        // Empty or missing callsigns become UNBEKANNT, so with no own callsign set, a frame whose
        // sender is also empty is treated as an own echo.
        var eigen = Normalisiere(eigenesRufzeichen, "UNBEKANNT");
        var absender = Normalisiere(rahmen.Kopf.Absender, "UNBEKANNT");
        var empfaenger = Normalisiere(rahmen.Kopf.Empfaenger, "UNBEKANNT");
        var schluessel = ErzeugeSchluessel(rahmen);
        var duplikat = _bekannteRahmen.Contains(schluessel);
        var eigenesEcho = absender.Equals(eigen, StringComparison.OrdinalIgnoreCase);
        var anUns = empfaenger.Equals(eigen, StringComparison.OrdinalIgnoreCase);
        var rundruf = empfaenger.Equals("ALLE", StringComparison.OrdinalIgnoreCase);
        // The lookup happens before recording, so the first sighting is never a duplicate; a frame
        // is recorded even when it then turns out to be an echo.
        if (!duplikat) Merke(schluessel);

        if (duplikat)
        {
            return new Fb2RxPipelineErgebnis(
                schluessel, true, eigenesEcho, anUns, rundruf, false, false, false,
                Fb2RxPipelineAktion.Duplikat,
                $"FB2-RX: Duplikat Sequenz {rahmen.Kopf.Sequenznummer}.",
                absender + " -> " + empfaenger + "; Rahmen wurde bereits übernommen und wird nicht erneut in Chat, Mesh oder Antwortlogik eingespeist.",
                "Nur protokollieren und weiter RX laufen lassen.");
        }

        if (eigenesEcho)
        {
            return new Fb2RxPipelineErgebnis(
                schluessel, false, true, anUns, rundruf, false, false, false,
                Fb2RxPipelineAktion.EigenesEcho,
                $"FB2-RX: eigenes Echo Sequenz {rahmen.Kopf.Sequenznummer}.",
                absender + " -> " + empfaenger + "; der Rahmen wird für Kanalwächter und Diagnose übernommen, erzeugt aber keine neue Nutzantwort.",
                "Echo ignorieren, RX weiterlaufen lassen.");
        }

        // A broadcast to ALLE takes the same branch as a direct frame; only the summary and
        // next-step texts differ.
        if (anUns || rundruf)
        {
            return new Fb2RxPipelineErgebnis(
                schluessel, false, eigenesEcho, anUns, rundruf, true, false, true,
                Fb2RxPipelineAktion.DirektQso,
                rundruf ? $"FB2-RX: Rundruf Sequenz {rahmen.Kopf.Sequenznummer}." : $"FB2-RX: Direktpaket Sequenz {rahmen.Kopf.Sequenznummer}.",
                absender + " -> " + empfaenger + "; gültiger Rahmen darf in Chat, Monitor und Direkt-QSO-Pfad laufen.",
                anUns ? "Nutzdaten übernehmen und automatische OK/Wiederholen-Antwort prüfen." : "Rundruf anzeigen; keine automatische Direktantwort senden.");
        }

        return new Fb2RxPipelineErgebnis(
            schluessel, false, eigenesEcho, anUns, rundruf, true, true, false,
            Fb2RxPipelineAktion.MeshBeobachten,
            $"FB2-RX: fremdes Ziel Sequenz {rahmen.Kopf.Sequenznummer}.",
            absender + " -> " + empfaenger + "; Rahmen bleibt im Monitor und wird als möglicher Mesh-Hop geprüft.",
            "Nicht im Chat anzeigen; Mesh-Weiterleitung nur nach Freigabe und Feldnachweis.");
    }

    public static string ErzeugeSchluessel(Fb2Rahmen rahmen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);
        // The key joins kind, sequence, upper-case sender and receiver, mode and the payload
        // checksum as at least four upper-case hex digits, so a checksum of 0x2A appears as 002A.
        return string.Join('|', rahmen.Kopf.Art, rahmen.Kopf.Sequenznummer,
            Normalisiere(rahmen.Kopf.Absender, "UNBEKANNT"),
            Normalisiere(rahmen.Kopf.Empfaenger, "UNBEKANNT"), rahmen.Kopf.Modus,
            rahmen.Kopf.NutzdatenPruefsumme.ToString("X4"));
    }

    private void Merke(string schluessel)
    {
        // A key that is already present is not queued a second time, which keeps queue and set the
        // same size.
        if (!_bekannteRahmen.Add(schluessel)) return;
        _reihenfolge.Enqueue(schluessel);
        // With a limit of 8, the ninth distinct key evicts the first, so that frame is accepted as
        // new again if it arrives later.
        while (_reihenfolge.Count > _maximaleRahmen)
            _bekannteRahmen.Remove(_reihenfolge.Dequeue());
    }

    private static string Normalisiere(string? rufzeichen, string fallback)
    {
        // Trimming and invariant upper-casing make ' abc1 ' and 'ABC1' the same callsign.
        var bereinigt = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(bereinigt) ? fallback : bereinigt;
    }
}
