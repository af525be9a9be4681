// Stands in for Java.IO.File and Java.Util.IList (Mono.Android bindings): Pelviria names them only
// in using aliases.
namespace Java.IO
{
	public class File
	{
	}
}

namespace Java.Util
{
	public interface IList
	{
	}
}
