namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Read-only-Zustand eines gekapselten FB-2-MVP-Protokoll-Pruefszenarios.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollPruefszenario(
    string Name,
    string ErwarteterStatus,
    string Status,
    bool ErwartungErfuellt,
    int Sperren,
    int Warnungen,
    string Bewertung,
    string NaechsteAktion);
