[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("phystest")]
