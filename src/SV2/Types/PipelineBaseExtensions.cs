/*
 * Converts a pipeline's module links between live module references and ModuleMarker placeholders
 * that hold only an ID and a type name, and removes modules left without inputs or outputs.
 * Freezing replaces each In, Ins, Out or Outs link with a marker. Unfreezing indexes the
 * pipeline's modules by ID with Index and swaps each marker back for the indexed module, dropping
 * links whose ID is not found. IsFrozen makes repeated calls in the same direction do nothing.
 * Pruning takes a snapshot of dangling modules, removes each one, then rechecks its former
 * neighbours recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SV2.Types.Extensions;

namespace SV2.Types
{
    public static class PipelineBaseExtensions
    {
        /// <summary>
        /// Null entries are skipped. Two modules with the same ModuleID make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<Guid, IModule> Index(this IEnumerable<IModule> modules)
        {
            var moduleByModuleID = new Dictionary<Guid, IModule>();
            foreach (var module in modules)
            {
                if (module != null)
                {
                    moduleByModuleID.Add(module.ModuleID, module);
                }
            }
            return moduleByModuleID;
        }

        /// <summary>
        /// The types must match exactly, otherwise it throws InvalidOperationException. When a type
        /// implements both the single-link and the list interface on one side, only the single link
        /// is copied. Returns module so the call can be chained.
        /// </summary>
        public static IModule CopyLinksRef(this IModule module, IModule moduleRef)
        {
            if (module.GetType() != moduleRef.GetType())
            {
                throw new InvalidOperationException();
            }

            if (module is IInModule inModule_)
            {
                inModule_.In = (moduleRef as IInModule).In;
            }
            else if (module is IInModules inModules_)
            {
                inModules_.Ins = (moduleRef as IInModules).Ins;
            }

            if (module is IOutModule outModule_)
            {
                outModule_.Out = (moduleRef as IOutModule).Out;
            }
            else if (module is IOutModules outModules_)
            {
                outModules_.Outs = (moduleRef as IOutModules).Outs;
            }
            
            return module;
        }

        /// <summary>
        /// Select is deferred, so each enumeration clones again, and null entries pass through as
        /// null. The freezing steps assign new link values to the clone rather than editing the
        /// list it shares with the original, so the originals keep their live links.
        /// </summary>
        public static IEnumerable<IModule> FreezeForSerialization(this IEnumerable<IModule> modules)
        {
            return modules.Select(module =>
            {
                // The clone's links are overwritten next with the original's link values, and only
                // then frozen.
                var moduleCopy = module?.DeepCloneInferred();
                if (module != null)
                {
                    moduleCopy.CopyLinksRef(module);
                    ProcessFreezingModuleIns(moduleCopy);
                    ProcessFreezingModuleOuts(moduleCopy);
                }
                return moduleCopy;
            });
        }

        /// <summary>
        /// The pipeline is flagged frozen only after every module has been processed.
        /// </summary>
        public static void FreezeForSerialization(this PipelineBase pipeline)
        {
            if (pipeline.IsFrozen) return;
            foreach (var module in pipeline.Modules)
            {
                ProcessFreezingModuleIns(module);
                ProcessFreezingModuleOuts(module);
            }
            pipeline.IsFrozen = true;
        }

        public static void UnfreezeFromSerialization(this PipelineBase pipeline)
        {
            if (!pipeline.IsFrozen) return;
            // The index is built before any link is rewritten, and each marker ID is resolved
            // against it.
            var modulesByID = pipeline.Modules.Index();
            foreach (var module in pipeline.Modules)
            {
                ProcessUnfreezingModuleIns(modulesByID, module);
                ProcessUnfreezingModuleOuts(modulesByID, module);
            }
            pipeline.IsFrozen = false;
        }

        /// <summary>
        /// A link that is already a marker keeps its stored ModuleType. Any other link records its
        /// runtime type name, so a module of class Foo becomes a marker with ModuleType "Foo", and
        /// freezing twice never turns the name into "ModuleMarker".
        /// </summary>
        private static void ProcessFreezingModuleIns(IModule module)
        {
            if (module is IInModule inModule_ && inModule_.In != null)
            {
                inModule_.In = new ModuleMarker
                {
                    ModuleID = inModule_.In.ModuleID,
                    ModuleType = (inModule_.In as ModuleMarker)?.ModuleType ?? inModule_.In.GetType().Name
                };
            }
            else if (module is IInModules inModules_)
            {
                // Null inputs are dropped. Two inputs with the same ModuleID make Add throw.
                var moduleInTypes = new Dictionary<Guid, string>();
                foreach (var moduleIn in inModules_.Ins)
                {
                    if (moduleIn != null)
                    {
                        moduleInTypes.Add(moduleIn.ModuleID, (moduleIn as ModuleMarker)?.ModuleType ?? moduleIn.GetType().Name);
                    }
                }
                // Assigning a new list instead of clearing the old one leaves any list shared with
                // another module, such as one handed over by CopyLinksRef, unchanged.
                inModules_.Ins = new List<IModule>();
                foreach (var moduleInType in moduleInTypes)
                {
                    inModules_.Ins.Add(new ModuleMarker { ModuleID = moduleInType.Key, ModuleType = moduleInType.Value });
                }
            }
        }

        /// <summary>
        /// Does the same as ProcessFreezingModuleIns, but for the output side.
        /// </summary>
        private static void ProcessFreezingModuleOuts(IModule module)
        {
            if (module is IOutModule outModule_ && outModule_.Out != null)
            {
                outModule_.Out = new ModuleMarker
                {
                    ModuleID = outModule_.Out.ModuleID,
                    ModuleType = (outModule_.Out as ModuleMarker)?.ModuleType ?? outModule_.Out.GetType().Name
                };
            }
            else if (module is IOutModules outModules_)
            {
                var moduleOutTypes = new Dictionary<Guid, string>();
                foreach (var moduleOut in outModules_.Outs)
                {
                    if (moduleOut != null)
                    {
                        moduleOutTypes.Add(moduleOut.ModuleID, (moduleOut as ModuleMarker)?.ModuleType ?? moduleOut.GetType().Name);
                    }
                }
                outModules_.Outs = new List<IModule>();
                foreach (var moduleOutType in moduleOutTypes)
                {
                    outModules_.Outs.Add(new ModuleMarker { ModuleID = moduleOutType.Key, ModuleType = moduleOutType.Value });
                }
            }
        }

        /// <summary>
        /// For a single input, TryGetValue leaves inModule null when the ID is missing. A marker
        /// for a module outside the pipeline therefore becomes a null In.
        /// </summary>
        private static void ProcessUnfreezingModuleIns(Dictionary<Guid, IModule> modulesByID, IModule module)
        {
            if (module is IInModule inModule_)
            {
                if (inModule_.In != null)
                {
                    modulesByID.TryGetValue(inModule_.In.ModuleID, out var inModule);
                    inModule_.In = inModule;
                }
            }
            else if (module is IInModules inModules_ && inModules_.Ins != null)
            {
                // The IDs are gathered before Ins is replaced, because the loop reads the old
                // list. Unresolved IDs are dropped, so with three input markers of which one is
                // unknown, Ins ends with two modules.
                var moduleInIDs = new List<Guid>();
                foreach (var moduleIn in inModules_.Ins)
                {
                    if (moduleIn != null)
                    {
                        moduleInIDs.Add(moduleIn.ModuleID);
                    }
                }
                inModules_.Ins = new List<IModule>();
                foreach (var moduleInID in moduleInIDs)
                {
                    if (modulesByID.TryGetValue(moduleInID, out var moduleIn))
                    {
                        inModules_.Ins.Add(moduleIn);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as ProcessUnfreezingModuleIns, but for outputs. A missing ID sets Out to
        /// null, and unknown list entries are dropped.
        /// </summary>
        private static void ProcessUnfreezingModuleOuts(Dictionary<Guid, IModule> modulesByID, IModule module)
        {
            if (module is IOutModule outModule_)
            {
                if (outModule_.Out != null)
                {
                    modulesByID.TryGetValue(outModule_.Out.ModuleID, out var outModule);
                    outModule_.Out = outModule;
                }
            }
            else if (module is IOutModules outModules_ && outModules_.Outs != null)
            {
                var moduleOutIDs = new List<Guid>();
                foreach (var moduleOut in outModules_.Outs)
                {
                    if (moduleOut != null)
                    {
                        moduleOutIDs.Add(moduleOut.ModuleID);
                    }
                }
                outModules_.Outs = new List<IModule>();
                foreach (var moduleOutID in moduleOutIDs)
                {
                    if (modulesByID.TryGetValue(moduleOutID, out var moduleOut))
                    {
                        outModules_.Outs.Add(moduleOut);
                    }
                }
            }
        }

        public static void Prune(this PipelineBase pipeline, Action<IModule> danglingModuleAction = null, Func<IModule, ModuleEndpoint, bool> pruningValidator = null)
        {
            // Take a snapshot of the list because the ordering of the collection is affected by unregistering some modules
            // (less modules... the snapshot is important).
            //
            // We do this at once because the pipeline modules references may be cyclics and the pruning could spread to
            // the quasi-whole pipeline graph !
            var danglingModules = pipeline.Modules.Where((IModule p) => DefaultPruneModulePredicate(p, null, pruningValidator)).ToList();

            foreach (var module in danglingModules)
            {
                PruneModule(pipeline, module, danglingModuleAction, pruningValidator);
            }
        }

        /// <summary>
        /// Has the same shape as DefaultPruneModulePredicate, so a custom test can replace it in
        /// PruneModule.
        /// </summary>
        internal delegate bool PruneModulePredicate(
                IModule module
              , Action<IModule> danglingModuleAction = null
              , Func<IModule, ModuleEndpoint, bool> pruningValidator = null
              );

        /// <summary>
        /// If the predicate holds, removes the module and then revisits its former neighbours,
        /// which may have become dangling. The recursive calls do not pass pruneModulePredicate, so
        /// beyond the first module the default predicate applies.
        /// </summary>
        internal static void PruneModule(
            this PipelineBase pipeline
          , IModule module
          , Action<IModule> danglingModuleAction = null
          , Func<IModule, ModuleEndpoint, bool> pruningValidator = null
          , PruneModulePredicate pruneModulePredicate = null
          )
        {

            pruneModulePredicate =
            pruneModulePredicate ?? DefaultPruneModulePredicate;

            // A module that has already been removed returns here. This stops the recursion on
            // cyclic links.
            if (!pipeline.Modules.Contains(module)) return;

            if (pruneModulePredicate(module, danglingModuleAction, pruningValidator))
            {
                // The neighbours are captured before removal, so the walk still reaches them
                // afterwards.
                var moduleIns = module.Ins().ToList();
                var moduleOuts = module.Outs().ToList();

                pipeline.DisconnectAndRemove(module);

                foreach (var moduleIn in moduleIns)
                {
                    PruneModule(pipeline, moduleIn, danglingModuleAction, pruningValidator);
                }
                foreach (var moduleOut in moduleOuts)
                {
                    PruneModule(pipeline, moduleOut, danglingModuleAction, pruningValidator);
                }
            }
        }

        /// <summary>
        /// A module is dangling when it can take inputs and Ins() yields none, or when it can give
        /// outputs and Outs() yields none. In each case the validator, when given, must also accept
        /// that endpoint. The input side is tested first. If it fails, for example because the
        /// validator rejects ModuleEndpoint.In, the output side is still tried.
        /// </summary>
        internal static bool DefaultPruneModulePredicate(
            IModule module
          , Action<IModule> danglingModuleAction = null
          , Func<IModule, ModuleEndpoint, bool> pruningValidator = null
          )
        {
            if (module is IInModule or IInModules && module.Ins().Count() == 0
               && (pruningValidator != null ? pruningValidator(module, ModuleEndpoint.In) : true))
            {
                // The action fires only for a module judged dangling, once per call that returns
                // true.
                if (danglingModuleAction != null) danglingModuleAction(module);
                return true;
            }
            else if (module is IOutModule or IOutModules && module.Outs().Count() == 0
                    && (pruningValidator != null ? pruningValidator(module, ModuleEndpoint.Out) : true))
            {
                if (danglingModuleAction != null) danglingModuleAction(module);
                return true;
            }

            return false;

        }
    }
}
