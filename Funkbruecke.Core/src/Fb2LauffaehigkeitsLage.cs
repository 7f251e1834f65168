/*
 * Declares two immutable positional records that carry data with no logic of their own, so two
 * instances are equal exactly when all their positional values are equal.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Snapshot of yes/no states across chat, sending, receiving, mode choice, mesh, profile and
/// practice, plus two upper mode limits.
/// </summary>
public sealed record Fb2LauffaehigkeitsLage(
    bool HauptfensterIstChatReduziert,
    bool NachrichtGehtNurInWarteschlange,
    bool SendemotorPrueftFreienKanal,
    bool SendemotorErzeugtAudio,
    bool SendemotorFuehrtPtt,
    bool SendemotorKehrtNachTxZuRxZurueck,
    bool AckNackTimeoutVerarbeitet,
    bool DauerRxAktiv,
    bool RxRahmenWerdenDekodiert,
    bool ChatFilterEigeneUndAlleAktiv,
    bool MonitorZeigtAlleRahmen,
    bool ModusAutomatikAktiv,
    Fb2UebertragungsModus MaximalerSchmalbandModus,
    Fb2UebertragungsModus MaximalerBreitbandModus,
    bool ModusKorrekturNachFehlernAktiv,
    bool MeshBakenInZweiFsk,
    bool MeshNachbarnGelernt,
    bool MeshRouteBisSechsHops,
    bool MeshWeiterleitungAutomatisch,
    bool ProfilRufzeichenAlsAdresse,
    bool ProfilLocatorGueltig,
    bool ProfilInfosInMeshUndFb2l,
    bool PraxisDirektQsoBereit,
    bool PraxisMeshMehrhopBereit);

/// <summary>
/// One numbered check entry, where Erfuellt holds whether it is met; nothing here checks that
/// Nummer is unique or positive, or that the strings are non-empty.
/// </summary>
public sealed record Fb2LauffaehigkeitsPunkt(
    int Nummer,
    string Bereich,
    bool Erfuellt,
    string Nachweis,
    string NaechsteAktion);
