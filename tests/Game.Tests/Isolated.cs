using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests
{
	/// <summary>
	/// Runs a test with fresh copies of the game's assemblies. The game keeps much of its state in statics, as a
	/// program that runs one game in its process may; a test that starts a game gets a process-like start of its own.
	/// </summary>
	static class Isolated
	{
		sealed class Fresh : AssemblyLoadContext
		{
			readonly string dir = Path.GetDirectoryName(typeof(Isolated).Assembly.Location);

			public Fresh(string name) : base(name) { }

			protected override Assembly Load(AssemblyName name)
			{
				// The game's assemblies and the libraries it uses get fresh copies; the test framework stays shared.
				var path = Path.Combine(dir, name.Name + ".dll");
				return !name.Name.StartsWith("xunit") && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
			}
		}

		/// <summary>
		/// From the test itself: runs this test again in a fresh context and returns true (the test then returns);
		/// in that context it returns false, and the test goes on.
		/// </summary>
		public static bool Elsewhere(object test, [CallerMemberName] string method = null)
		{
			if (AssemblyLoadContext.GetLoadContext(typeof(Isolated).Assembly) != AssemblyLoadContext.Default)
				return false;
			var context = new Fresh(method);
			var type = context.LoadFromAssemblyName(new AssemblyName("Game.Tests")).GetType(test.GetType().FullName);
			// Type names read from saved files resolve to the fresh copies too.
			using (context.EnterContextualReflection())
			try
			{
				type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}
	}
}
