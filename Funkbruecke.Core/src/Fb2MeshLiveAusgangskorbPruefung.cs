/*
 * Judges one outbox entry of a mesh packet against the current time, its route plan and its field
 * evidence, and condenses the result into one record of flags, status texts and a next action.
 * Bewerte first evaluates the field-evidence pair. It then branches: delivered and failed entries
 * get a fixed outcome, while open entries go through the ACK-timeout check and, only when that
 * check asks for it, the substitute-route check. Every path ends in Erzeuge, which allows repeat
 * and substitute sends only when the field-evidence chain is complete, and which adds the operator
 * hint.
 */
namespace Funkbruecke.Core.Kern;
/// <summary>
/// SollWiederholen and ErsatzrouteBereit are already gated on complete field evidence by Erzeuge,
/// so callers can act on them directly.
/// </summary>
public sealed record Fb2MeshLiveAusgangskorbBewertung(bool WartetAufRueckwegAck, bool TimeoutFaellig, bool SollWiederholen, bool ErsatzrouteBereit, bool FehlerantwortNoetig, Fb2HopEmpfehlung? NaechsterHop, Fb2MeshAckTimeoutBewertung AckTimeout, Fb2MeshFeldnachweisPaarBewertung Feldnachweise, Fb2MeshErsatzrouteBewertung Ersatzroute, string Status, string Detail, string NaechsteAktion, string Praxisgrenze, string Bedienhinweis);
public static class MeshAusgangskorbRegeln
{
  /// <summary>
  /// Status is compared ignoring case, and any status other than the two final ones counts as open,
  /// including unknown strings.
  /// </summary>
  public static bool IstOffen(MeshAusgangskorbEintrag eintrag) => !eintrag.Status.Equals("zugestellt", System.StringComparison.OrdinalIgnoreCase) && !eintrag.Status.Equals("fehlgeschlagen", System.StringComparison.OrdinalIgnoreCase);
  /// <summary>
  /// Equal timestamps count as due, because the comparison is less than or equal.
  /// </summary>
  public static bool IstFaellig(MeshAusgangskorbEintrag eintrag, System.DateTimeOffset jetzt) => IstOffen(eintrag) && eintrag.NaechsterVersuchAb <= jetzt;
}
public static class Fb2MeshLiveAusgangskorbPruefung
{
  public static Fb2MeshLiveAusgangskorbBewertung Bewerte(Fb2MeshLiveAusgangskorbLage lage)
  {
    // Every one of these inputs is dereferenced further down, so a null is rejected here with
    // ArgumentNullException.
    System.ArgumentNullException.ThrowIfNull(lage);
    System.ArgumentNullException.ThrowIfNull(lage.Eintrag);
    System.ArgumentNullException.ThrowIfNull(lage.Plan);
    System.ArgumentNullException.ThrowIfNull(lage.Feldnachweise);
    var eintrag = lage.Eintrag;
    // Field evidence is evaluated before the status branches, so delivered and failed entries also
    // report it in their detail and flags.
    var feldnachweise = BewerteFeldnachweise(lage);
    if (eintrag.Status.Equals("zugestellt", System.StringComparison.OrdinalIgnoreCase))
    {
      // A delivered entry is passed to the ACK check with the ACK marked as received, its real
      // attempt count, and whether the plan has a substitute route.
      var zugestelltAck = Fb2MeshAckTimeoutPruefung.Bewerte(new Fb2MeshAckTimeoutLage(eintrag.PaketId, eintrag.AktualisiertAm, lage.Jetzt, eintrag.Sendeversuche, eintrag.MaximaleSendeversuche, lage.AntwortTimeout, true, lage.Plan.Ersatz is not null));
      return Erzeuge(eintrag, zugestelltAck, feldnachweise, new Fb2MeshErsatzrouteBewertung(false, lage.Plan.Primaer, "FB2-Mesh-Ersatzroute: nicht nötig.", "Paket ist bereits zugestellt.", "Auftrag abgeschlossen lassen."), "FB2-Mesh-Live: Rückweg-ACK angekommen.", $"Paket {eintrag.PaketId} ist zugestellt. {feldnachweise.Detail}", "Kein weiterer TX nötig.");
    }
    if (eintrag.Status.Equals("fehlgeschlagen", System.StringComparison.OrdinalIgnoreCase))
    {
      // For a failed entry, the attempt count is set to the maximum, no ACK is marked as received,
      // and no substitute is offered to the ACK check.
      var fehlerAck = Fb2MeshAckTimeoutPruefung.Bewerte(new Fb2MeshAckTimeoutLage(eintrag.PaketId, eintrag.AktualisiertAm, lage.Jetzt, eintrag.MaximaleSendeversuche, eintrag.MaximaleSendeversuche, lage.AntwortTimeout, false, false));
      // The substitute result carries no hop, and the entry's last message serves as both its
      // detail and the detail of the status.
      return Erzeuge(eintrag, fehlerAck, feldnachweise, new Fb2MeshErsatzrouteBewertung(false, null, "FB2-Mesh-Ersatzroute: Auftrag fehlgeschlagen.", eintrag.LetzteMeldung, "Fehler im Protokoll halten oder manuell neu starten."), "FB2-Mesh-Live: Fehlerantwort nötig.", $"Paket {eintrag.PaketId} ist fehlgeschlagen. {eintrag.LetzteMeldung}", "Fehlerstatus anzeigen und keine automatische Wiederholung starten.");
    }
    var ackTimeout = Fb2MeshAckTimeoutPruefung.Bewerte(new Fb2MeshAckTimeoutLage(eintrag.PaketId, eintrag.AktualisiertAm, lage.Jetzt, eintrag.Sendeversuche, eintrag.MaximaleSendeversuche, lage.AntwortTimeout, false, lage.Plan.Ersatz is not null));
    // The substitute-route check runs only when the ACK check requests it. Otherwise the primary
    // route stays selected and a waiting note is used.
    var ersatzroute = ackTimeout.SollErsatzrouteVersuchen
            ? Fb2MeshErsatzroutePruefung.Bewerte(new Fb2MeshErsatzrouteLage(lage.Plan, eintrag.LetzterNaechsterHop, eintrag.Sendeversuche, 1, ackTimeout.TimeoutFaellig, lage.BedienfreigabeAktiv))
            : new Fb2MeshErsatzrouteBewertung(false, lage.Plan.Primaer, "FB2-Mesh-Ersatzroute: noch nicht nötig.", "ACK-Timeout ist noch nicht fällig oder Wiederholung läuft über den Primärweg.", "Auf Rückweg-ACK warten.");
    // Precedence is: error reply, then substitute route, then due timeout, then waiting. For
    // example, a due timeout together with a chosen substitute yields the substitute-route status,
    // not the timeout status.
    var status = ackTimeout.SollFehlerantwortErzeugen
            ? "FB2-Mesh-Live: Fehlerantwort nötig."
            : ersatzroute.SollErsatzNutzen
                ? $"FB2-Mesh-Live: Ersatzroute bereit über {ersatzroute.GewaehlterHop?.NaechsterHop}."
                : ackTimeout.TimeoutFaellig ? "FB2-Mesh-Live: ACK-Timeout fällig."
                : "FB2-Mesh-Live: wartet auf Rückweg-ACK.";
    // The limit text names the display name of the highest automatic mode from the catalogue. It
    // is built here because it also becomes part of the detail.
    var praxisgrenze = "FB2-Mesh-Automatikgrenze: profilabhängig bis maximal " + Fb2ModusKatalog.Hole(Fb2MeshAutomatik.MaximalerAutomatikModus).AnzeigeName + "; vor jeder Aussendung bleiben Feldnachweis, Kanalprüfung, Horchfenster und Sendesicherheit Pflicht.";
    var detail = $"{ackTimeout.Detail} Feldnachweise: {feldnachweise.Detail} Ersatzroute: {ersatzroute.Detail} {praxisgrenze}";
    // This follows the same precedence as the status, with a plain retry placed before waiting.
    var naechsteAktion = ackTimeout.SollFehlerantwortErzeugen ? "Originalauftrag als fehlgeschlagen markieren und Fehlerantwort anzeigen."
            : ersatzroute.SollErsatzNutzen ? "Nächsten TX über Ersatzroute einreihen."
            : ackTimeout.SollWiederholen ? "Wiederholung über Warteschlange einreihen."
            : "RX weiterlaufen lassen und Rückweg-ACK abwarten.";
    // Incomplete field evidence overrides status and next action only when an automatic retry or
    // substitute send would otherwise follow. It never does so when an error reply is due.
    if (!ackTimeout.SollFehlerantwortErzeugen && !feldnachweise.FreigabeketteVollstaendig && (ackTimeout.SollWiederholen || ersatzroute.SollErsatzNutzen))
    {
      status = "FB2-Mesh-Live: Feldnachweis sperrt Wiederholung.";
      detail = $"{ackTimeout.Detail} Feldnachweise: {feldnachweise.Detail} Ersatzroute: {ersatzroute.Detail} {praxisgrenze}";
      naechsteAktion = "Hin- und Rückweg-Feldnachweise prüfen; nicht automatisch wiederholen oder auf Ersatzroute senden.";
    }
    return Erzeuge(eintrag, ackTimeout, feldnachweise, ersatzroute, status, detail, naechsteAktion, praxisgrenze);
  }
  private static Fb2MeshFeldnachweisPaarBewertung BewerteFeldnachweise(Fb2MeshLiveAusgangskorbLage lage)
  {
    // The primary route's next hop is used as the far end for both outbound and return evidence,
    // with the own station at the near end.
    var hop = lage.Plan.Primaer?.NaechsterHop;
    // A missing or blank hop gives an incomplete result with all flags false, and the pair check
    // is not called.
    return string.IsNullOrWhiteSpace(hop) ? new Fb2MeshFeldnachweisPaarBewertung(false, false, false, null, null, "FB2-Mesh-Feldnachweise unvollständig.", "Ohne primären nächsten Hop können Hin- und Rückweg-Feldnachweise nicht zugeordnet werden.", "Route aktualisieren und erneut prüfen.") : Fb2MeshFeldnachweisPaarPruefung.Bewerte(new Fb2MeshFeldnachweisPaarLage(lage.Feldnachweise, lage.EigeneStation, hop, hop, lage.EigeneStation));
  }
  private static Fb2MeshLiveAusgangskorbBewertung Erzeuge(MeshAusgangskorbEintrag eintrag, Fb2MeshAckTimeoutBewertung ackTimeout, Fb2MeshFeldnachweisPaarBewertung feldnachweise, Fb2MeshErsatzrouteBewertung ersatz, string status, string detail, string naechsteAktion, string? praxisgrenze = null)
  {
    // The delivered and failed paths pass no limit text, so it is built here with the same wording
    // as in Bewerte.
    praxisgrenze ??= "FB2-Mesh-Automatikgrenze: profilabhängig bis maximal " + Fb2ModusKatalog.Hole(Fb2MeshAutomatik.MaximalerAutomatikModus).AnzeigeName + "; vor jeder Aussendung bleiben Feldnachweis, Kanalprüfung, Horchfenster und Sendesicherheit Pflicht.";
    var bedienhinweis = ErzeugeBedienhinweis(ackTimeout, feldnachweise, ersatz);
    var feldnachweiseVollstaendig = feldnachweise.FreigabeketteVollstaendig;
    // Waiting for the ACK requires an open entry with no due timeout, so a delivered entry always
    // reports false here.
    return new Fb2MeshLiveAusgangskorbBewertung(MeshAusgangskorbRegeln.IstOffen(eintrag) && !ackTimeout.TimeoutFaellig, ackTimeout.TimeoutFaellig, ackTimeout.SollWiederholen && feldnachweiseVollstaendig, ersatz.SollErsatzNutzen && feldnachweiseVollstaendig, ackTimeout.SollFehlerantwortErzeugen, ersatz.GewaehlterHop, ackTimeout, feldnachweise, ersatz, status, detail, naechsteAktion, praxisgrenze, bedienhinweis);
  }
  private static string ErzeugeBedienhinweis(Fb2MeshAckTimeoutBewertung ackTimeout, Fb2MeshFeldnachweisPaarBewertung feldnachweise, Fb2MeshErsatzrouteBewertung ersatz)
  {
    // The checks run in the same order as the precedence in Bewerte, so the hint matches the
    // chosen status.
    if (ackTimeout.SollFehlerantwortErzeugen) return "Normaler Ablauf: FunkBrücke stoppt den Auftrag und zeigt den Fehler; der Nutzer sendet nichts manuell nach.";
    if (!feldnachweise.FreigabeketteVollstaendig && (ackTimeout.SollWiederholen || ersatz.SollErsatzNutzen)) return "Normaler Ablauf: Die Automatik bleibt stehen, bis Hin- und Rückweg-Feldnachweise vollständig sind.";
    if (ersatz.SollErsatzNutzen) return "Normaler Ablauf: FunkBrücke nutzt die Ersatzroute und reiht den nächsten Versuch selbst ein.";
    if (ackTimeout.SollWiederholen) return "Normaler Ablauf: FunkBrücke reiht die Wiederholung selbst ein und prüft vor TX wieder Kanal und Sicherheit.";
    return "Normaler Ablauf: RX läuft weiter; FunkBrücke wartet auf den Rückweg-ACK.";
  }
}
public sealed record MeshAusgangskorbNeustartPruefung(string Status, string Kurzfassung, string NaechsteAktion, int Gesamt, int Offen, int Faellig, int Zugestellt, int Fehlgeschlagen, int DoppeltePaketIds);
