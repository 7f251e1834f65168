namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
}
