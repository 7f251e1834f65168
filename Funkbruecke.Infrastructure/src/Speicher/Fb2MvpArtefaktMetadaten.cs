namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Kompakte lokale Metadaten fuer aufgezeichnete FB2-MVP-Konserven ohne Quellpfad und ohne Roh-Payload.
/// </summary>
public sealed record Fb2MvpArtefaktMetadaten(
    int SchemaVersion,
    DateTimeOffset ErstelltAm,
    string Ereigniskennung,
    string Status,
    string MvpModus,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    string JsonDateiname,
    string WavDateiname,
    ushort EreignisPruefsumme,
    ushort ArtefaktPruefsumme,
    ushort MetadatenPruefsumme,
    ushort WavSamplePruefsumme,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Sicherheitsstatus,
    string Kurzfassung,
    string NaechsteAktion);
