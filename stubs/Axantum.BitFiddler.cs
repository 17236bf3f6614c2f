// Stand-in for the Axantum.BitFiddler library: BootLibrary.cs and OzModbusBaudRate.cs name its
// namespace in a using directive but call nothing from it, so it is left empty.
namespace Axantum.BitFiddler
{
}
