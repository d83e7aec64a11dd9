/*
 * Models an audio/video processing pipeline as a list of modules whose links live on the modules
 * themselves: single-link modules expose In or Out, multi-link modules expose Ins or Outs lists.
 * Connect and Disconnect keep both ends of a link in step, after ThrowIfFrozen and
 * ValidateConnectionModules have checked the frozen state, membership in Modules and type
 * compatibility. A pipeline counts as frozen when any module links to a ModuleMarker, and a frozen
 * pipeline refuses every edit. Equality and hashing ignore the order of Modules by matching
 * modules on ModuleID, and ToString walks the links recursively to draw processor and analog
 * output chains.
 */
using ServiceStack;
using SV2.Types.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Serializable for binary formats and DataContract for data-contract serializers; only members
    /// marked DataMember take part in the latter, so IsFrozen is not written there.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PipelineBase : IEquatable<PipelineBase>
    {
        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public PipelineBase()
        {
            // Starts empty so Connect, equality and hashing can enumerate Modules without a null
            // check on a fresh instance.
            Modules = new List<IModule>();
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// The only data member, so a serialized pipeline carries its modules (and, through them,
        /// their links) and nothing else.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Modules", Description = "Collection of modules in the audio/video processing pipeline.", AllowMultiple=true)]
        public List<IModule> Modules { get; set; }

        /// <summary>
        /// Null means not yet computed; a true or false value is a cached result or one set
        /// internally.
        /// </summary>
        private bool? isFrozen;
        /// <summary>
        /// Kept out of data-contract output; when the cache is unset, the value is derived from the
        /// modules on first read.
        /// </summary>
        [IgnoreDataMember]
        public bool IsFrozen
        {
            get
            {
                // Computed once and then cached, so later changes to Modules do not change the
                // reported value unless the internal setter resets it.
                if (!isFrozen.HasValue)
                {
                    isFrozen = FrozenPipelinePredicate(this);
                }
                return isFrozen.Value;
            }
            // Lets code in the same assembly, such as DeepClone, force the frozen state without
            // running the predicate.
            internal set => isFrozen = value;
        }
        #endregion Properties

        #region Operators
        /// <summary>
        /// Checks reference identity first so two nulls compare equal, then rejects a single null
        /// before calling the instance Equals, which would otherwise be called on null.
        /// </summary>
        public static bool operator ==(PipelineBase left, PipelineBase right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (left is null || right is null)
            {
                return false;
            }
            else
            {
                return left.Equals(right);
            }
        }
        public static bool operator !=(PipelineBase left, PipelineBase right)
        {
            return !(left == right);
        }
        #endregion Operators

        /// <summary>
        /// A module link counts as a freeze marker only when the linked module is a ModuleMarker.
        /// </summary>
        public static readonly Func<IModule, bool> FrozenModulePredicate = p => p is ModuleMarker;

        /// <summary>
        /// True when any module has a ModuleMarker among the modules returned by its Outs() or
        /// Ins() helpers; an empty Modules list therefore gives false.
        /// </summary>
        public static readonly Func<PipelineBase, bool> FrozenPipelinePredicate = (PipelineBase pipeline) => 
            pipeline.Modules.Any( p => p.Outs().Any(FrozenModulePredicate) || p.Ins().Any(FrozenModulePredicate));


        #region static methods
        #region GetModulesOfType()
        /// <summary>
        /// Enumerates <paramref name="modules"/> and collects all module of type <typeparamref name="T"/> into a new typed list and returns it.
        /// </summary>
        public static List<T> GetModulesOfType<T>(IEnumerable<IModule> modules) where T : class, IModule
        {
            // Uses an as-cast, so modules of subclasses of T are kept, null entries and other
            // types are skipped, and the input order is preserved.
            var modulesOfType = new List<T>();
            foreach (var module in modules)
            {
                var typedModule = module as T;
                if (typedModule != null)
                {
                    modulesOfType.Add(typedModule);
                }
            }
            return modulesOfType;

        }
        #endregion GetModulesOfType()
        #endregion static methods

        #region IEquatable
        public override bool Equals(object obj)
        {
            // A non-PipelineBase argument becomes null through the cast, so the typed overload
            // returns false for it.
            return Equals(obj as PipelineBase);
        }


        public bool Equals(PipelineBase other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Exact runtime type comparison, so a derived pipeline never equals a base pipeline
            // with identical modules.
            if (GetType() != other.GetType())
                return false;

            // Comparing counts first lets the loop below check only this side's modules: equal
            // counts plus every module of this found in other implies a match, provided ModuleIDs
            // are unique.
            if (Modules.Count != other.Modules.Count)
                return false;

            // We test On .IsFrozen even though we technically have that info in .Modules elements.
            // Just a little faster than iterating and testing each module in the .Modules collection.
            if (IsFrozen != other.IsFrozen)
                return false;

            var membersEqual = Modules.Count == other.Modules.Count;

            if (membersEqual)
            {
                // Index collections by ModuleID
                Dictionary<Guid, IModule> thisModules = PipelineBaseExtensions.Index(other.Modules);


                // Now iterate thru' our modules and compare with any module in thisModules that has the same ModuleID
                foreach (var pipelineModule in Modules.Where(p => p != null))
                {
                    IModule otherModule;
                    // A module of this pipeline whose ModuleID is missing from the other pipeline
                    // makes the pipelines unequal.
                    if (!thisModules.TryGetValue(pipelineModule.ModuleID, out otherModule))
                    {
                        return false;
                    }

                    // Module-level Equals is checked first; the link checks below then compare
                    // only the ModuleIDs of linked modules, not the linked objects themselves.
                    if (pipelineModule is not null && !pipelineModule.Equals(otherModule))
                    {
                        return false;
                    }

                    // Test IInModule
                    if (pipelineModule is IInModule thisIIon)
                    {
                        var otherIIon = otherModule as IInModule;
                        // Fails when exactly one side has an input link; when both are null the
                        // check passes and the ID comparison is skipped.
                        if (thisIIon.In == null != (otherIIon.In == null))
                        {
                            return false;
                        }
                        // Both inputs are present here, so their ModuleIDs are compared; linked
                        // objects that are distinct but share an ID count as equal.
                        if (thisIIon.In != null && (thisIIon.In.ModuleID != otherIIon.In.ModuleID))
                        {
                            return false;
                        }
                    }
                    //Test IOutModule
                    if (pipelineModule is IOutModule thisOut)
                    {
                        var otherOut = otherModule as IOutModule;
                        // Same rule as for In: the output link must be present on both sides or
                        // absent on both.
                        if (thisOut.Out == null != (otherOut.Out == null))
                        {
                            return false;
                        }
                        if (thisOut.Out != null && thisOut.Out.ModuleID != otherOut.Out.ModuleID)
                        {
                            return false;
                        }
                    }
                    //Test IInModules
                    if (pipelineModule is IInModules thisIInModules)
                    {
                        IInModules otherIInModules = otherModule as IInModules;
                        // Compares the two Ins lists as sets of ModuleIDs: this side's IDs are
                        // loaded, each of the other side's IDs must remove one, and nothing may be
                        // left over.
                        var pipelineModulesInTemp = new HashSet<Guid>();
                        foreach (var modulePathItem in thisIInModules.Ins)
                        {
                            pipelineModulesInTemp.Add(modulePathItem.ModuleID);
                        }
                        foreach (var modulePathItem in otherIInModules.Ins)
                        {
                            // Example: this Ins {A, B} and other Ins {B, A} remove both and pass;
                            // other Ins {A} leaves B and fails; other Ins {A, A} fails on the
                            // second A, since the set held it only once.
                            if (!pipelineModulesInTemp.Remove(modulePathItem.ModuleID))
                            {
                                return false;
                            }
                        }
                        if (pipelineModulesInTemp.Count != 0)
                        {
                            return false;
                        }
                    }
                    //Test IOutModules
                    if (pipelineModule is IOutModules thisIOutModules)
                    {
                        IOutModules otherIOutModules = otherModule as IOutModules;
                        // The same set comparison as for Ins, applied to the Outs lists so that
                        // output order does not matter.
                        var pipelineModulesOutTemp = new HashSet<Guid>();
                        foreach (var modulePathItem in thisIOutModules.Outs)
                        {
                            pipelineModulesOutTemp.Add(modulePathItem.ModuleID);
                        }
                        foreach (var modulePathItem in otherIOutModules.Outs)
                        {
                            if (!pipelineModulesOutTemp.Remove(modulePathItem.ModuleID))
                            {
                                return false;
                            }
                        }
                        if (pipelineModulesOutTemp.Count != 0)
                        {
                            return false;
                        }
                    }

                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // This calculation of the hash code will depend upon the ordering of the elements in .Modules
            // We can't trust the persistence of that order, 
            // e.g. creating a .Modules collection by enumerating a hash table of modules will likely have a different order,
            // even if it contains all of same modules.
            // We need to ignore the item order by making an ordered collection of hash codes.


            var hashCodeByModuleID = new SortedDictionary<Guid, IModule>();

            foreach (var pipelineModule in Modules)
            {
                if (pipelineModule != null)
                {
                    // Add throws if two non-null modules share a ModuleID, so GetHashCode requires
                    // unique IDs; null entries are skipped, as in Equals.
                    hashCodeByModuleID.Add(pipelineModule.ModuleID, pipelineModule);
                }

            }
            // Seeding with IsFrozen keeps the hash in line with Equals, which treats frozen and
            // unfrozen pipelines as different.
            int hashCode = IsFrozen.GetHashCode();
            foreach (var item in hashCodeByModuleID)
            {
                // Each step shifts the running value and adds the next module's hash, so the
                // result depends on every module and on their ModuleID order.
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + item.Value.GetHashCode();
            }
            return hashCode;
        }
        #endregion IEquatable


        public override string ToString()
        {
            // Dictionary.Add throws on a repeated ModuleID and a null entry fails on the ModuleID
            // read, so ToString expects unique, non-null modules.
            var modulesByID = new Dictionary<Guid, IModule>();
            var processors = new List<AVProcessor>();
            var outputs = new List<AnalogAudioOutput>();

            foreach (var module in Modules)
            {
                modulesByID.Add(module.ModuleID, module);
                // Each module is sorted into at most one bucket; modules that are neither
                // processors nor analog outputs get no line of their own and show up only inside
                // the link chains.
                AVProcessor avprocessor = module as AVProcessor;
                if (avprocessor != null)
                {
                    processors.Add(avprocessor);
                    continue;
                }
                AnalogAudioOutput output = module as AnalogAudioOutput;
                if (output != null)
                {
                    outputs.Add(output);
                    continue;
                }
            }

            // The frozen banner precedes every module line, so a frozen pipeline's text begins
            // with it.
            var description = IsFrozen ? "Frozen pipeline" + Environment.NewLine : string.Empty;

            foreach (var item in processors)
            {
                // The descriptor length is passed as the indent, so a processor's second and later
                // inputs wrap to a new line and line up under its first input.
                string descriptor = string.Format("Processor #{0}", item.ModuleID);

                // Inputs are drawn before outputs on the same line; when inputs wrap onto several
                // lines, the outputs follow the last of them.
                description = description + descriptor + GetInPathsDescription(item, descriptor.Length) + GetOutPathsDescription(item, descriptor.Length) + Environment.NewLine;
            }
            foreach (var item in outputs)
            {
                string descriptor = string.Format("Analog Audio Output #{0}", item.ModuleID);
                // Only input chains are drawn for analog outputs.
                description = description + descriptor + GetInPathsDescription(item, descriptor.Length) + Environment.NewLine;
            }
            return description;
        }
        #region methods
        #region Connect()
        /// <summary>
        /// Establishes a connection from upstreamModule to downstreamModule through the appropriate input/output properties in the ModuleBase
        /// </summary>
        public void Connect(IModule upstreamModule, IModule downstreamModule)
        {
            // The frozen check comes before validation, so a frozen pipeline throws a plain
            // Exception even when the arguments are invalid.
            ThrowIfFrozen();
            ValidateConnectionModules(upstreamModule, downstreamModule);

            // Test IOuts
            if (upstreamModule is IOutModule outModule)
            {
                // A single-output module holds one link at a time; an existing link must be
                // removed with Disconnect before a new one is made.
                if (outModule.Out != null)
                {
                    string exceptionText = string.Format("Upstream {0} #{1} already has {2} #{3} connected to its output. Disconnect before attempting to connect {4} # {5}.", outModule.GetType().Name, outModule.ModuleID, outModule.Out.GetType().Name, outModule.Out.ModuleID, downstreamModule.GetType().Name, downstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                outModule.Out = downstreamModule;
            }
            else if (upstreamModule is IOutModules outsModule)
            {
                // Duplicates are detected by ModuleID rather than by reference, so a different
                // object with the same ID is also refused.
                if (outsModule.Outs.FirstOrDefault(m => m.ModuleID == downstreamModule.ModuleID) != null)
                {
                    string exceptionText = string.Format("Upstream {0} #{1} already has {2} #{3} connected to its output.", outsModule.GetType().Name, outsModule.ModuleID, downstreamModule.GetType().Name, downstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                outsModule.Outs.Add(downstreamModule);
            }
            //Test IIns
            if (downstreamModule is IInModule inModule)
            {
                // As on the output side, a single-input module refuses a second upstream link.
                if (inModule.In != null)
                {
                    var exceptionText = string.Format("Downstream {0} #{1} already has {2} #{3} connected to its input. Disconnect before attempting to connect {4} # {5}."
                        , inModule.GetType().Name, inModule.ModuleID, inModule.In.GetType().Name, inModule.In.ModuleID, upstreamModule.GetType().Name, upstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                inModule.In = upstreamModule;
            }
            //Test IInModels
            else if (downstreamModule is IInModules thisIInModels)
            {
                if (thisIInModels.Ins.FirstOrDefault(m => m.ModuleID == upstreamModule.ModuleID) != null)
                {
                    string exceptionText = string.Format("Downstream {0} #{1} already has {2} #{3} connected to its input.", thisIInModels.GetType().Name, thisIInModels.ModuleID, upstreamModule.GetType().Name, upstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                // Can't have more than one AudioProcessorSource connected to an AVProcessor .Ins
                if (downstreamModule is AVProcessor && upstreamModule is AudioProcessorSource)
                {
                    var alreadyConnectedModule = thisIInModels.Ins.FirstOrDefault(m => m is AudioProcessorSource);
                    if (alreadyConnectedModule != null)
                    {
                        string exceptionText = $"Downstream {thisIInModels.GetType().Name} #{thisIInModels.ModuleID} already has AudioProcessorSource #{alreadyConnectedModule.ModuleID} connected to its input - ony one allowed.";
                        throw new InvalidOperationException(exceptionText);
                    }

                }
                // Reached only after the duplicate and AudioProcessorSource checks pass; the
                // upstream side was already linked above.
                thisIInModels.Ins.Add(upstreamModule);
            }

        }
        #endregion Connect()
        #region Disconnect()
        /// <summary>
        /// Removes a connection from upstreamModule to downstreamModule through the appropriate input/output properties in the ModuleBase
        /// </summary>
        public void Disconnect(IModule upstreamModule, IModule downstreamModule)
        {
            ThrowIfFrozen();
            ValidateConnectionModules(upstreamModule, downstreamModule);

            //Test IOuts
            if (upstreamModule is IOutModule outModule)
            {
                // Uses the == operator on the interface type, which compares references, so only
                // the exact linked instance matches.
                if (outModule.Out != downstreamModule)
                {
                    string exceptionText = string.Format("{0} #{1} isn't connected to the output of {2} #{3}", downstreamModule.GetType().Name, downstreamModule.ModuleID, upstreamModule.GetType().Name, upstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                outModule.Out = null;
            }
            else if (upstreamModule is IOutModules outsModule)
            {
                // List.Remove returns false when no element matches; it matches through the
                // module's Equals and removes only the first match.
                if (!outsModule.Outs.Remove(downstreamModule))
                {
                    string exceptionText = string.Format("{0} #{1} isn't connected to the output of {2} #{3}", downstreamModule.GetType().Name, downstreamModule.ModuleID, upstreamModule.GetType().Name, upstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
            }
            //Test IIns
            if (downstreamModule is IInModule inModule)
            {
                // The input side gets the same reference check and the same removal as the output
                // side.
                if (inModule.In != upstreamModule)
                {
                    string exceptionText = string.Format("{0} #{1} isn't connected to the input of {2} #{3}", upstreamModule.GetType().Name, upstreamModule.ModuleID, downstreamModule.GetType().Name, downstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
                inModule.In = null;
            }
            //Test IInModels
            else if (downstreamModule is IInModules thisIInModels)
            {
                if (!thisIInModels.Ins.Remove(upstreamModule))
                {
                    string exceptionText = string.Format("{0} #{1} isn't connected to the input of {2} #{3}", upstreamModule.GetType().Name, upstreamModule.ModuleID, downstreamModule.GetType().Name, downstreamModule.ModuleID);
                    throw new InvalidOperationException(exceptionText);
                }
            }
        }
        #endregion Disconnect()
        #region DisconnectAndRemove()
        public void DisconnectAndRemove(IModule module)
        {
            // Frozen pipelines throw before the null check, as in Connect.
            ThrowIfFrozen();
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }
            // Membership is by reference, so an equal but distinct module object is not accepted.
            if (!IsModuleReferencedInModuleList(module))
            {
                throw new ArgumentException(string.Format("{0} #{1} isn't part of the pipeline's module list", module.GetType().Name, module.ModuleID));
            }
            IInModule testIn = module as IInModule;
            // A single input is detached through Disconnect, which also requires the upstream
            // module to be in Modules; a link to a module outside the list makes this throw.
            if (testIn?.In != null)
            {

                Disconnect(testIn.In, module);
            }
            else if (module is IInModules testInModels)
            {
                // Create a copy of the list to iterate on (we'll be removing items (IModule instances) from it, causing exception)
                var inCopy = new List<IModule>(testInModels.Ins);
                foreach (var inItem in inCopy)
                {
                    Disconnect(inItem, module);
                }
            }
            IOutModule testOut = module as IOutModule;
            if (testOut?.Out != null)
            {

                // Only one output link is possible here, so a single Disconnect clears both ends.
                Disconnect(module, testOut.Out);
            }
            else if (module is IOutModules testOutModels)
            {
                // Create a copy of the list to iterate on (we'll be removing items (IModule instances) from it, causing exception)
                var outCopy = new List<IModule>(testOutModels.Outs);
                foreach (var outItem in outCopy)
                {
                    Disconnect(module, outItem);
                }
            }
            // Removed only after all links are cleared, so no remaining module still points at it
            // through In, Out, Ins or Outs.
            Modules.Remove(module);
        }

        #endregion DisconnectAndRemove()
        #region IsModuleReferencedInModuleList()
        /// <summary>
        /// Compares references with ==, so for example a module deserialized separately but
        /// carrying the same ModuleID is not found.
        /// </summary>
        public bool IsModuleReferencedInModuleList(IModule module)
        {
            foreach (var modulesItem in Modules)
            {
                if (modulesItem == module)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion IsModuleReferencedInModuleList()
        #region DeepClone()
        /// <summary>
        /// Fills <paramref name="dest"/> with a frozen copy of the modules of <paramref name="src"/>.
        /// </summary>
        protected static void DeepClone(PipelineBase src, PipelineBase dest)
        {
            // dest is marked frozen before its modules are set and is thawed only when src was not
            // frozen, so dest ends in the same frozen state as src.
            dest.IsFrozen = true;
            // The module list comes from FreezeForSerialization, and ToList gives dest a List of
            // its own rather than a shared enumerable.
            dest.Modules = src.Modules.FreezeForSerialization().ToList();

            // Thaw dest when src wasn't frozen.
            if (!src.IsFrozen)
            {
                dest.UnfreezeFromSerialization();
            }
        }
        #endregion DeepClone()

        #region GetInPathsDescription
        /// <summary>
        /// Follows input links upstream recursively and renders each as "&lt; Type #id"; indent is
        /// the column where the first sibling began, used to align later siblings.
        /// </summary>
        protected static string GetInPathsDescription(IModule module, int indent = 0)
        {
            string description = string.Empty;
            if (module != null)
            {

                IInModule testIIn = module as IInModule;
                IInModules testIIns = module as IInModules;

                // A module that implements IInModule is never treated as IInModules here, even if
                // it implements both.
                if (testIIn != null)
                {
                    if (testIIn.In != null)
                    {
                        string inDescription = string.Format("< {0} #{1} ", testIIn.In.GetType().Name, testIIn.In.ModuleID);
                        description += inDescription;
                        // The upstream chain is appended inline; its indent grows by this
                        // segment's length, so branches further up line up under their own first
                        // sibling.
                        description += GetInPathsDescription(testIIn.In, indent + inDescription.Length);
                    }
                }
                else if (testIIns != null)
                {
                    if (testIIns.Ins != null && testIIns.Ins.Count > 0)
                    {
                        for (int i = 0; i < testIIns.Ins.Count; i++)
                        {
                            // Example: indent 15 and two inputs A and B: A's text follows on the
                            // current line, then a newline and 15 spaces put B directly below A.
                            if (i >= 1)
                            {
                                description += Environment.NewLine;
                                for (int idtCtr = 0; idtCtr < indent; idtCtr++)
                                {
                                    description += " ";
                                }
                            }
                            var child = testIIns.Ins[i];
                            string inDescription = string.Format("< {0} #{1} ", child.GetType().Name, child.ModuleID);
                            description += inDescription;
                            description += GetInPathsDescription(child, indent + inDescription.Length);
                        }
                    }
                }
            }
            return description;
        }
        #endregion GetInPathsDescription

        #region GetOutPathsDescription
        /// <summary>
        /// The downstream counterpart of GetInPathsDescription, drawing "&gt; Type #id" segments
        /// and using the same indent rule; indent has no default here.
        /// </summary>
        protected static string GetOutPathsDescription(IModule module, int indent)
        {
            string description = string.Empty;
            if (module != null)
            {

                IOutModule testOut = module as IOutModule;
                IOutModules testOuts = module as IOutModules;


                // A single-output module takes precedence over the multi-output form, as on the
                // input side.
                if (testOut != null)
                {
                    if (testOut.Out != null)
                    {
                        string outStr = string.Format("> {0} #{1} ", testOut.Out.GetType().Name, testOut.Out.ModuleID);

                        description += outStr;
                        description += GetOutPathsDescription(testOut.Out, indent + outStr.Length);
                    }
                }
                else if (testOuts != null)
                {
                    if (testOuts.Outs != null && testOuts.Outs.Count > 0)
                    {
                        for (int i = 0; i < testOuts.Outs.Count; i++)
                        {
                            // Later outputs wrap to a new line padded to the indent so they align
                            // under the first output.
                            if (i >= 1)
                            {
                                description += Environment.NewLine;
                                for (int idtCtr = 0; idtCtr < indent; idtCtr++)
                                {
                                    description += " ";
                                }
                            }
                            var child = testOuts.Outs[i];
                            string outDescription = string.Format("> {0} #{1} ", child.GetType().Name, child.ModuleID);
                            description += outDescription;
                            description += GetOutPathsDescription(child, indent + outDescription.Length);
                        }
                    }
                }
            }
            return description;
        }

        #endregion GetOutPathsDescription

        #region RemoveUnrequiredLinks()
        /// <summary>
        /// Iterates over links contained in linkCollection, removing any whose ModuleID isn't contained in requiredModuleIDs 
        /// </summary>
        protected static void RemoveUnrequiredLinks(List<IModule> linkCollection, HashSet<Guid> requiredModuleIDs)
        {
            // Matches are collected first and removed afterwards, because removing from a List
            // while enumerating it throws.
            var extraneousLinks = new List<IModule>();
            foreach (var modulesLink in linkCollection)
            {
                if (!requiredModuleIDs.Contains(modulesLink.ModuleID))
                {
                    extraneousLinks.Add(modulesLink);
                }
            }

            foreach (var item in extraneousLinks)
            {
                // List.Remove removes the first element equal to the item, so the removed entry
                // may be an equal duplicate rather than the exact collected one.
                linkCollection.Remove(item);
            }
        }
        #endregion RemoveUnrequiredLinks()




        #region ThrowIfFrozen()
        protected void ThrowIfFrozen()
        {
            // Reads IsFrozen, which may compute and cache the frozen state on first use.
            if (IsFrozen)
            {
                throw new Exception("Pipeline is frozen.");
            }
        }
        #endregion ThrowIfFrozen()
        #region ValidateConnectionModules()
        /// <summary>
        /// The checks run in a fixed order (nulls, membership, endpoint kinds, then CanConnect on
        /// both sides), so the first failing rule decides which exception is thrown.
        /// </summary>
        protected void ValidateConnectionModules(IModule upstreamModule, IModule downstreamModule)
        {
            if (upstreamModule == null)
            {
                throw new ArgumentNullException("upstreamModule");
            }
            if (downstreamModule == null)
            {
                throw new ArgumentNullException("downstreamModule");
            }
            // A missing upstream module throws InvalidOperationException while a missing
            // downstream module throws ArgumentException, so callers catching these must handle
            // both types.
            if (!IsModuleReferencedInModuleList(upstreamModule))
            {
                throw new InvalidOperationException(string.Format("{0} #{1} isn't part of the pipeline's module list", upstreamModule.GetType().Name, upstreamModule.ModuleID));
            }
            if (!IsModuleReferencedInModuleList(downstreamModule))
            {
                throw new ArgumentException(string.Format("{0} #{1} isn't part of the pipeline's module list", downstreamModule.GetType().Name, downstreamModule.ModuleID));
            }
            // The upstream module must be able to hold an output link, either a single Out or an
            // Outs list.
            if (!(upstreamModule is IOutModule || upstreamModule is IOutModules))
            {
                throw new ArgumentException(string.Format("{0} #{1} has no output - upstream modules must have at least one possible output connection", upstreamModule.GetType().Name, upstreamModule.ModuleID), "upstreamModule");
            }
            if (!(downstreamModule is IInModule || downstreamModule is IInModules))
            {
                throw new ArgumentException(string.Format("{0} #{1} has no input - downstream modules must have at least one possible input connection", downstreamModule.GetType().Name, downstreamModule.ModuleID), "upstreamModule");
            }
            // Each end decides whether it accepts the other module's runtime type: downstream
            // checks its input endpoint first, then upstream checks its output endpoint.
            if (!downstreamModule.CanConnect(ModuleEndpoint.In, upstreamModule.GetType()))
            {
                throw new ArgumentException(string.Format("{0} #{1} doesn't accept {2} #{3} at its input", downstreamModule.GetType().Name, downstreamModule.ModuleID, upstreamModule.GetType().Name, upstreamModule.ModuleID), "upstreamModule");
            }
            if (!upstreamModule.CanConnect(ModuleEndpoint.Out, downstreamModule.GetType()))
            {
                throw new ArgumentException(string.Format("{0} #{1} doesn't accept {2} #{3} at its output", upstreamModule.GetType().Name, upstreamModule.ModuleID, downstreamModule.GetType().Name, downstreamModule.ModuleID), "downstreamModule");
            }
        }
        #endregion ValidateConnectionModules()
        #endregion methods
    }
}
