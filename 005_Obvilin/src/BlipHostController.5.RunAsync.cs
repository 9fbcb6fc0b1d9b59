// DownloadProgressPump's decompiled RunAsync and its state machine, moved here from BlipHostController.5.cs
// (which is built): another version of the readable RunAsync in BlipHostController.6.cs, which is built, so
// this file stays out (Obvilin.Service.csproj).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

internal sealed partial class BlipHostController
{
	private sealed partial class DownloadProgressPump
	{
		[System.Runtime.CompilerServices.AsyncStateMachineAttribute(typeof(ProgressPumpStateMachine))]
		internal Task RunAsync()
		{
			ProgressPumpStateMachine a = default(ProgressPumpStateMachine);
			a.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			a.Owner = this;
			a.State = -1;
			a.Builder.Start(ref a);
			return a.Builder.Task;
		}
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal partial struct ProgressPumpStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			
			public DownloadProgressPump Owner;
			
			private TaskAwaiter awaiter;
		}
	}
}
