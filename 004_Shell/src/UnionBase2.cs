// 005's FlagMessage.cs (linked in Shell.csproj) names ServiceMessage's union base UnionBase2: the
// union tags 0 to 5 of ServiceMessage hold it as FlagMessage (tag 2).
global using UnionBase2 = ServiceMessage;
