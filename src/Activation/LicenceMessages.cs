/*
 * The licence check every compile makes before anything is parsed. Only an active licence within
 * its dates passes; every other state refuses the whole request with one error that says what is
 * wrong and what to do.
 */
using System;
using System.Globalization;
using Alvadex.Compiler;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Licensing;

namespace Activation;

internal static class LicenceMessages
{
    /// <summary>Null when this machine's licence is active; otherwise the refusal.</summary>
    public static CompilationResult RefuseIfUnlicensed() => RefuseFor(LicenceService.Current(), DateTimeOffset.UtcNow);

    internal static CompilationResult RefuseFor(LicenceInfo licence, DateTimeOffset now)
    {
        var message = MessageFor(licence, now);
        if (message == null)
        {
            return null;
        }

        var refusals = new DiagnosticBag();
        refusals.AddError(DiagnosticCodes.Udn0015, message, SourceLocation.None);
        return CompilationResult.Refused(refusals.Snapshot());
    }

    private static string MessageFor(LicenceInfo licence, DateTimeOffset now)
    {
        // default(LicenceState) reads as Active, so a missing licence is never taken for one.
        if (licence == null)
        {
            return "Alvadex found no licence on this machine. Activate your licence, then compile again.";
        }

        switch (licence.LicenceState)
        {
            case LicenceState.Active:
                if (licence.ValidFrom is { } from && now < from)
                {
                    return $"Your Alvadex licence is valid from {Day(from)}, and today is {Day(now)}. " +
                        "Check this machine's date and time, or wait until then.";
                }

                if (licence.ValidUntil is { } until && now > until)
                {
                    return $"Your Alvadex licence ran until {Day(until)}. Renew it, then compile again.";
                }

                return null;
            case LicenceState.NotActivated:
                return "Alvadex is not activated on this machine. Activate your licence, then compile again.";
            case LicenceState.Expired:
                return licence.ValidUntil is { } expired
                    ? $"Your Alvadex licence expired on {Day(expired)}. Renew it, then compile again."
                    : "Your Alvadex licence has expired. Renew it, then compile again.";
            case LicenceState.OtherMachine:
                return "Your Alvadex licence is activated on another machine. Deactivate it there and activate it here, then compile again.";
            default:
                return "Your Alvadex licence could not be verified. Activate it again, then compile again.";
        }
    }

    private static string Day(DateTimeOffset date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
