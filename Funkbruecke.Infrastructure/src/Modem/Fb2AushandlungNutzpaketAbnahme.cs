/*
 * Carries one immutable check result: a pass flag, status, detail and next-step texts, two nested
 * sub-results and an item list.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed record Fb2AushandlungNutzpaketAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2NachbarModusKopplungsAbnahme ModusKopplung,
    Fb2ProduktiverSendemotorAbnahme Sendemotor,
    IReadOnlyList<Fb2AushandlungNutzpaketPunkt> Punkte);
