// Stand-in for Zenject (no registry here serves it): installers and the scene runner that installs them and injects the scene.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container;

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }

        public virtual void InstallBindings() { }
    }

    public class MonoInstaller<T> : MonoInstaller { }

    /// <summary>
    /// The scene's runner. The Player builds the scene inactive (or under an inactive root), adds the installers,
    /// calls Run, then activates the scene: every scene MonoBehaviour is injected before its Awake.
    /// </summary>
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public DiContainer Container { get; private set; }

        /// <summary>
        /// Makes the container, runs each installer's InstallBindings, makes the NonLazy bindings, then injects every
        /// MonoBehaviour under this object's root (the scene; inactive ones too) except the installers and this runner.
        /// </summary>
        public void Run()
        {
            Container = new DiContainer();
            foreach (var installer in Installers) installer.Install(Container);
            Container.ResolveNonLazy();
            var root = transform;
            while (root.parent != null) root = root.parent;
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                if (!(mb is MonoInstaller) && !(mb is SceneContext)) Container.Inject(mb);
        }
    }
}
