/*
 * A PostSharp aspect that logs exceptions escaping public methods and rethrows them. A sandbox
 * termination instead makes a MilestoneSdkFacade instance recreate its SDK, and callers get a
 * ConnectionException.
 */
using TallaRen.Timex.SDK.ExternalSystem;
using JetBrains.Annotations;
using PostSharp.Aspects;
using PostSharp.Serialization;
using Sandbox.Common;
using TallaRen.Timex.Shared.CommonClasses;

namespace TallaRen.MilestonePlugin.Sdk
{
    [PSerializable]
    internal sealed class OnRemoteProcessTerminated : OnMethodBoundaryAspect
    {
        [UsedImplicitly]
        public override void OnException(MethodExecutionArgs args)
        {
            // Non-public methods get the base handling with no logging, so the exception is logged
            // only once, at the public boundary.
            if (!args.Method.IsPublic)
            {
                base.OnException(args);
                return;
            }

            args.FlowBehavior = FlowBehavior.RethrowException;
            args.Exception.Log();

            if (args.Exception is SandboxTerminatedException)
            {
                (args.Instance as MilestoneSdkFacade)?.RecreateSdk();
                // ThrowException throws this replacement; RethrowException would rethrow the
                // original sandbox exception instead.
                args.Exception = new ConnectionException();
                args.FlowBehavior = FlowBehavior.ThrowException;
            }
            else
            {
                base.OnException(args);
            }
        }
    };
}
