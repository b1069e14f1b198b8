// Lets the tests (tests/Tests.csproj) reach the evaluators' internal classes and members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
