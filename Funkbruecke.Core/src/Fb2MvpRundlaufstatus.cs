/*
 * Two immutable records support a round-trip check: one carries its boolean preconditions, the
 * other its outcome as status light, summary, next action, completeness flag and release points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// All thirteen flags are positional constructor parameters, so callers must pass every one in this
/// order.
/// </summary>
public sealed record Fb2MvpRundlaufstatusVoraussetzungen(
    bool TestTxGesendet,
    bool GegenstationsRxBestaetigt,
    bool AckNackVorschauBereit,
    bool ManuelleAntwortVorgemerkt,
    bool AntwortSendeauftragPruefbar,
    bool AntwortEinzelschussBereit,
    bool AntwortEinzelschussGesendet,
    bool AckNackRxZugeordnet,
    bool AckNackAuftragsbindungBestaetigt,
    bool AckNackAuftragsbindungGesperrt,
    bool PttAktiv,
    bool SendepfadLaeuft,
    bool ProduktiverTxBleibtGesperrt);

public sealed record Fb2MvpRundlaufstatusErgebnis(
    string Ampel,
    string Kurzfassung,
    string NaechsteAktion,
    bool RundlaufVollstaendig,
    bool ProduktiverTxBleibtGesperrt,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
