// Stand-in for the third-party anti-cheat toolkit: src only imports this namespace and uses none of its types.
namespace CodeStage.AntiCheat.ObscuredTypes
{
}
