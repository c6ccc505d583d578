// The host (the renderer's and the input's stand-in) and the tests read what is on screen.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
