// Stand-in for the maker's licence library Rapid.Core, which can't be had. It verifies no key,
// so it always refuses: -3 where there is no license.bin in the application's base directory,
// -2 where there is one.
using System.IO;
using System.Threading.Tasks;

namespace Rapid.Core.System.Security
{
	public class Result
	{
		public int Code { get; set; }

		public string Message { get; set; }

		public int ValidDays { get; set; }
	}

	public static class License
	{
		public static Task<Result> CheckBinAsync()
		{
			bool exists = File.Exists(Path.Combine(global::System.AppContext.BaseDirectory, "license.bin"));
			return Task.FromResult(new Result
			{
				Code = exists ? -2 : -3,
				Message = exists ? "The licence file cannot be verified." : "The licence file does not exist."
			});
		}
	}
}
