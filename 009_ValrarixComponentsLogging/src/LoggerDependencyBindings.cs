/*
 * Sets up NLog to write Info-level and higher messages to the console, then binds ILogger in the
 * kernel to a factory that walks the call stack and names each logger after the first type outside
 * Ninject and the Valrarix dependency-injection code.
 */
using Ninject.Modules;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using Valrarix.Components.DependencyInjection;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Valrarix.Components.Logging
{
	public class LoggerDependencyBindings : NinjectModule
	{
		/// <summary>
		/// The search starts at this frame index, so a stack with no more frames than this always
		/// gets the fallback logger.
		/// </summary>
		private const int StackFramesToJumpUp = 7;

		public override void Load()
		{
			LogManager.Setup().LoadConfiguration(builder =>
			 {
				 builder.ForLogger().FilterMinLevel(LogLevel.Info).WriteToConsole();
			 });
			DI.Kernel.Bind<ILogger>().ToMethod(p =>
			{
				StackTrace stackTrace = new StackTrace();
				if (stackTrace.FrameCount > StackFramesToJumpUp)
				{
					int i = StackFramesToJumpUp;
					while (stackTrace.FrameCount > i)
					{
						// Frames are scanned outward one at a time, and null frames, methods or
						// types are skipped.
						StackFrame stackFrame = stackTrace.GetFrame(i++);
						if (stackFrame != null)
						{
							MethodBase method = stackFrame.GetMethod();
							if (method != null)
							{
								Type callingTypeCandidate = method.ReflectedType;
								if (callingTypeCandidate != null)
								{
									String typeName = callingTypeCandidate.FullName;
									if (typeName != null)
									{
										// Upper-casing the name makes the filter below ignore
										// case.
										typeName = typeName.ToUpper();
										if (!typeName.Contains("NINJECT") &&
											!typeName.Contains("VALRARIX.COMPONENTS.DEPENDENCYINJECTION"))
										{
											return LogManager.GetLogger(callingTypeCandidate.FullName, callingTypeCandidate);
										}
									}
								}
							}
						}
					}
				}
				// GetType() here is this module's type.
				return LogManager.GetLogger("<Unknown>", GetType());
			});
		}
	}
}
