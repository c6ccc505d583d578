// The stand-ins' assembly attributes: the host (the renderer's and the input's stand-in) and the tests
// read the stand-ins' internal members, such as what is on screen.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
