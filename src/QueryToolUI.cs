/*
 * Keeps the parameter list shown in the query window for a selected object. ShowInfo fills the
 * list from the given parameters, then from IQueryInfoProvider components on the context, then
 * from extra providers, and forces the bound list to rebuild; GetParameterValue evaluates a
 * parameter against the current context. HideInfo, also reached by closing the window with Toggle,
 * freezes the list into static name and value pairs and drops the context.
 */
using System;
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    public class QueryToolUI : ManagerBehaviour<QueryToolUI>
    {
        public readonly List<IQueryParameter> parameters = new List<IQueryParameter>();
        public GameObject window;
        public bool active
        {
            get { return window.activeSelf; }
            set { window.SetActive(value); }
        }
        public UnityEngine.Object currentContext { get; private set; }
        /// <summary>
        /// Uses the Unity object truth test, so a destroyed context also counts as no info.
        /// </summary>
        public bool hasInfo { get { return currentContext; } }
        public string currentInfoTile { get { return currentInfo.title; } }

        public DataBindingListLeaf listLeaf;
        public QueryInfo currentInfo;

        public void ShowInfo(QueryInfo info, IEnumerable<QueryParameter> parameters, UnityEngine.Object context, params IQueryInfoProvider[] additionalProviders)
        {
            // Nothing is collected while the window is closed or the context is missing or
            // destroyed.
            if (!context || !active)
            {
                return;
            }

            currentContext = context;
            currentInfo = info;

            this.parameters.Clear();
            if (parameters != null)
            {
                this.parameters.AddRange(parameters);
            }

            CollectProviders(context);
            additionalProviders.ForEach(p => p.CollectParameters(this.parameters));

            listLeaf.Clear();
            listLeaf.ForceUpdate(true);
        }

        public void Toggle()
        {
            active = !active;
            if(!active && currentContext)
            {
                HideInfo(currentContext);
            }
        }

        private void CollectProviders(UnityEngine.Object context)
        {
            GameObject go = context as GameObject;
            // At most one cast succeeds; a Component context collects from the providers on its
            // GameObject.
            Component c = context as Component;

            if(go != null)
            {
                IQueryInfoProvider[] goProviders = go.GetComponents<IQueryInfoProvider>();
                goProviders.ForEach(p => p.CollectParameters(parameters));
            }

            if(c != null)
            {
                IQueryInfoProvider[] cProviders = c.GetComponents<IQueryInfoProvider>();
                cProviders.ForEach(p => p.CollectParameters(parameters));
            }
        }

        public void HideInfo(UnityEngine.Object context)
        {
            if (currentContext != context)
            {
                return;
            }

            // The pooled copy is read after parameters is cleared, so each entry's current value
            // is captured as a fixed StaticQueryParameter before the context is dropped.
            List<IQueryParameter> cachedBeforeRecycle = ListPool<IQueryParameter>.Get(parameters);
            parameters.Clear();
            parameters.AddRange(cachedBeforeRecycle.Select(p =>
            {
                StaticQueryParameter sp = new StaticQueryParameter();
                sp.name = p.name;
                sp.value = p.value;
                return sp;
            }));
            ListPool<IQueryParameter>.Return(cachedBeforeRecycle);

            currentContext = null;
        }

        public string GetParameterValue(QueryParameter parameter)
        {
            return parameter.valueGetter(currentContext);
        }
    }
}
