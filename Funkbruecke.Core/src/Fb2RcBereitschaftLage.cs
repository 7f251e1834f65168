namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bereichsindikator der passiven Brückenkontrollkarte. Die Werte kommen aus
/// tatsächlich vorhandenen Anwendungszuständen; es entstehen keine Kanalkommandos.
/// </summary>
public sealed record Fb2RcBereitschaftLage(
    bool RufzeichenGueltig,
    bool AudioEingangGewaehlt,
    bool AudioAusgangGewaehlt,
    bool AudioRxAktiv,
    bool CatOderManuelleFrequenzBereit,
    bool FrequenzProfilGeprueft,
    bool KanalpruefungAktiv,
    bool HorchfensterAktiv,
    bool PttAus,
    bool SendemotorFrei,
    bool WarteschlangeOderTestpaketBereit,
    bool Fb2PraxisprobeBereit);
