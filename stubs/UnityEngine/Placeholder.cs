// Stand-in for the game engine (UnityEngine): grows as the game's files come into the build.
namespace UnityEngine
{
}
