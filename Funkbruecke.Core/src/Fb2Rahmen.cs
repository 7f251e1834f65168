namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein vollständiger Fb2-Rahmen: Kopf, Nutzdaten und Klartext-Markierung.
/// </summary>
/// <param name="Kopf">Typisierter Rahmenkopf.</param>
/// <param name="Nutzdaten">Nutzdatenbereich (ggf. komprimiert).</param>
/// <param name="RahmenText">Klartext S/E-Markierung.</param>
public sealed record Fb2Rahmen(
    Fb2Rahmenkopf Kopf,
    byte[] Nutzdaten,
    string RahmenText);
