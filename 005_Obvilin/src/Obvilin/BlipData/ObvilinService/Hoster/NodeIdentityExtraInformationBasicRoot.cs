/*
 * Defines a group holding three optional string values, Nickname, Color and Notes, with no
 * subgroups. A paired dispatcher lets visitors read and write those values through lenses. The
 * group reaches that dispatcher through its VisitorDispatcher property, which returns one shared
 * instance. The dispatcher then casts the incoming group back to the concrete type before building
 * a lens for each property. Property order is the same in the name lists, in the full walk and in
 * the by-name branches.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;
using System;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class NodeIdentityExtraInformationBasicRoot : IBlipDataGroup
    {
        /// <summary>
        /// Returns the constant false.
        /// </summary>
        bool IBlipDataGroup.__n6b7886a3dc098abe103c1de2() => false;

        /// <summary>
        /// Yields the three property names in declaration order; the sequence is lazy, so each
        /// enumeration starts it afresh.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.__n1dc3efbfa278faa09a73df68()
        {
            yield return "Nickname";
            yield return "Color";
            yield return "Notes";
        }

        /// <summary>
        /// Yields the same three names in the same order as the list above; editing one list
        /// without the other makes them disagree.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.__n6147b746d11eb4b2c5105366()
        {
            yield return "Nickname";
            yield return "Color";
            yield return "Notes";
        }

        /// <summary>
        /// Array.Empty returns a cached empty array, so neither this nor the next member allocates
        /// per call.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.__ne9715498a7b4160fc634457c() => Array.Empty<IBlipDataGroup>();

        IEnumerable<Type> IBlipDataGroup.__ncabbbc41b8cc056239026c1d() => Array.Empty<Type>();

        /// <summary>
        /// Builds a fresh, separate instance rather than returning this one.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.__n05d4a86eda600564a100ec52() => new NodeIdentityExtraInformationBasicRoot();

        /// <summary>
        /// Get-only, so the holder object itself cannot be replaced; its content changes through
        /// Update, as the dispatcher's setter lambdas do.
        /// </summary>
        public BlipHostedValue<string?> Nickname { get; }

        public BlipHostedValue<string?> Color { get; }

        public BlipHostedValue<string?> Notes { get; }

        /// <summary>
        /// Computed on each read, but it returns the same static dispatcher instance every time.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher;
    }

    class NodeIdentityExtraInformationBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static NodeIdentityExtraInformationBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityExtraInformationBasicRootVisitorDispatcher();

        /// <summary>
        /// There are no named subgroups, so every lookup yields null.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Yields an empty sequence for every input, like the group's own empty IBlipDataGroup
        /// sequence.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            NodeIdentityExtraInformationBasicRoot? typed;

            if ((typed = currentGroup as NodeIdentityExtraInformationBasicRoot) != null)
            {
            }

            yield break;
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            NodeIdentityExtraInformationBasicRoot? typed;

            if ((typed = currentGroup as NodeIdentityExtraInformationBasicRoot) != null)
            {
                // All three are plain string lenses, and each setter passes the visitor's value
                // into Update on its own hosted value, so a visitor that writes Color changes only
                // Color.
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Nickname", () => typed.Nickname.Value!, v => typed.Nickname.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Color", () => typed.Color.Value!, v => typed.Color.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Notes", () => typed.Notes.Value!, v => typed.Notes.Update(v)), values);
            }
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            NodeIdentityExtraInformationBasicRoot? typed;

            if ((typed = currentGroup as NodeIdentityExtraInformationBasicRoot) != null)
            {
                // The match is exact and case-sensitive, so a name such as "notes" reaches the
                // final return and nothing is visited.
                if (propertyName == "Nickname")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Nickname", () => typed.Nickname.Value!, v => typed.Nickname.Update(v)), values);
                    return;
                }

                if (propertyName == "Color")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Color", () => typed.Color.Value!, v => typed.Color.Update(v)), values);
                    return;
                }

                if (propertyName == "Notes")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(typed, "Notes", () => typed.Notes.Value!, v => typed.Notes.Update(v)), values);
                    return;
                }

                // An unknown name, like a group of another type, ends the call without visiting
                // anything or throwing.
                return;
            }
        }
    }
}
