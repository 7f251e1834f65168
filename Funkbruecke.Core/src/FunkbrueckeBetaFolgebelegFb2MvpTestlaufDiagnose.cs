/*
 * Packs a test-run diagnosis into one immutable record: five text fields, five yes/no flags, two
 * counts and a read-only list of points.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// Record equality compares Punkte by list reference, not by its contents.
    /// </summary>
    public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose(
        string Status,
        bool EinzeltestsGruen,
        bool Fb2GesamtgruppeLaeuftLang,
        bool GruppenlaufEingegrenzt,
        bool KontrollierterTestlaufEmpfohlen,
        bool ProduktiverFb2TxWeiterGesperrt,
        string SchwererBlock,
        int GepruefteGruppen,
        int BlockierendePunkte,
        string Kurzfassung,
        string Diagnosezeile,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt> Punkte);
}
