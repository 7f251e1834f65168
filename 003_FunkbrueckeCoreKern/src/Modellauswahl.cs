namespace Funkbruecke.Core.Kern;
