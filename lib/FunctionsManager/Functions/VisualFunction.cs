/*
 * A menu function that leaves the creation of its workspace to a delegate. The five-argument
 * constructor chains to the one-argument one, so a null factory is rejected either way, and it
 * uses the same picture for the small and the large icon.
 */
using System;
using Utilities.MVVM;

namespace FunctionsManager.Functions
{
    /// <summary>
    /// A function that opens a workspace of WorkspaceType, made by its factory (which may return null to decline).
    /// </summary>
    public class VisualFunction : FunctionBase
    {
        public delegate IMultiViewWorkspace CreateWorkspaceDelegate();

        private readonly CreateWorkspaceDelegate createWorkspace;

        public VisualFunction(CreateWorkspaceDelegate createWorkspace)
        {
            if (createWorkspace == null)
                throw new ArgumentNullException("createWorkspace");
            this.createWorkspace = createWorkspace;
        }

        public VisualFunction(string systemName, string name, Uri picture, Type workspaceType, CreateWorkspaceDelegate createWorkspace)
            : this(createWorkspace)
        {
            SystemName = systemName;
            Name = name;
            PathToSmallPic = picture;
            PathToLargePic = picture;
            WorkspaceType = workspaceType;
        }

        public Type WorkspaceType { get; set; }

        public IMultiViewWorkspace CreateWorkspace()
        {
            // The factory runs anew on every call; nothing is cached.
            return createWorkspace();
        }
    }
}
