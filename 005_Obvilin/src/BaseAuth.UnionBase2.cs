// UnionBase2, moved here from BaseAuth.cs (which is built): another copy of the value union that is built,
// 004_Shell/src/UnionBase.cs, so this file stays out (Obvilin.Service.csproj).

[MessagePack.Union(0, typeof(FlagMessage))]
[MessagePack.Union(1, typeof(CaseOneType))]
[MessagePack.Union(2, typeof(CaseTwoType))]
[MessagePack.Union(3, typeof(IdMessage))]
[MessagePack.Union(4, typeof(CaseFourType))]
[MessagePack.Union(5, typeof(CaseFiveType))]
[MessagePack.MessagePackObject]
public abstract class UnionBase2
{
	protected UnionBase2() { }
}
