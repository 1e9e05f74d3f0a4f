/*
 * A generic base for a view that gathers the local player's buildings into collections of
 * per-building views, and lets the user filter those collections by top-level category. Subclasses
 * decide which buildings pass the owner and category filters, how a passing building is placed
 * into a collection, and how the selected collections refresh. Initialize must run before any
 * category is selected, because selection filters the already built collections list.
 * AnalysisViewCollection is the matching base for one group of views, and it derives its count and
 * emptiness from its views list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AnalysisCollectionUIView<T,P> : MonoBehaviour where T : AnalysisViewCollection<P>
    {
        [SerializeField] protected AnalysisItems analysisItems;
        public ProductionUICategory[] allowedCategories;
        public List<ProductionUICategory> categories = new List<ProductionUICategory>();
        public List<T> collections = new List<T>();
        public List<T> selectedCollections = new List<T>();

        /// <summary>
        /// Keeps only the collections whose top-level category equals cat. It also sets the
        /// selected flag on every allowed category, true for matching entries and false for all
        /// others. Only the newly selected collections are then refreshed for the current day.
        /// </summary>
        public virtual void SelectCategory(DataCategory cat)
        {
            //clear selected
            selectedCollections = new List<T>();

            //find collections matching category
            selectedCollections = collections.FindAll(bc => bc.topLevelCategory == cat);

            //find and mark category
            System.Array.ForEach(allowedCategories, bc => bc.selected = (bc.dataCategory == cat));

            //update
            UpdateValues(TimeManager.instance.today);
        }

        /// <summary>
        /// Rebuilds the collections from scratch by offering every registered building to
        /// TryAddBuilding.
        /// </summary>
        public virtual void Initialize()
        {
            collections.Clear();
            foreach (Building bld in BuildingManager.instance.buildingsList)
            {
                TryAddBuilding(bld);
            }
        }

        protected abstract void ProcessBuilding(Building building);

        protected abstract bool FilterCategory(Building building, out ProductionUICategory category);

        protected abstract bool FilterOwner(Building building);

        protected abstract void UpdateValues(GameDate gd);

        /// <summary>
        /// The owner filter runs first, and &amp;&amp; stops early, so the category lookup and its
        /// out value are only reached for buildings that pass it. The categories list gains each
        /// matched category only once, however many buildings fall into it.
        /// </summary>
        protected virtual void TryAddBuilding(Building building)
        {
            ProductionUICategory cat = null;

            if (FilterOwner(building) && FilterCategory(building, out cat))
            {
                ProcessBuilding(building);
                if (!categories.Contains(cat))
                {
                    categories.Add(cat);
                }
            }
        }
    }

    public abstract class AnalysisViewCollection<T>
    {
        /// <summary>
        /// Set by subclasses; SelectCategory compares it with the chosen category to decide which
        /// collections are shown.
        /// </summary>
        public DataCategory topLevelCategory { get; protected set; }
        public List<T> views = new List<T>();

        public int count => views.Count;
        public virtual string name => string.Empty;
        /// <summary>
        /// Owners drop a collection once its last view has been removed.
        /// </summary>
        public bool empty => (count == 0);
        public SVGImporter.SVGAsset icon => null;
        public abstract bool Belongs(T analysisView);
        public abstract void RemoveView(T view);
        public abstract void Update(GameDate gd);
    }
}
