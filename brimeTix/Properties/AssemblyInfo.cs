using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Mellero.Tests")]
