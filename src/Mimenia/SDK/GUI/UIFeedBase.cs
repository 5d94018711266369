using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Drag-to-feed panel for one entity or a group: shows its recipes and the basket as drag icons;
    /// while an icon is dragged, the map object under the pointer goes to DragHandle every frame.
    /// </summary>
    public abstract class UIFeedBase : WindowBase
    {
        private const string StartQueueBubble = "start_queue";

        [SerializeField] private GameObject panel;
        [SerializeField] private GUIList recipes;
        [SerializeField] private DragItemPrefab basket;

        protected EntityBase target { get; set; }
        protected EntityBase[] targets { get; set; }
        protected ComponentJobQueueData targetJob;
        protected ComponentJobQueueData[] targetJobs;
        protected bool IsDragging;
        /// <summary>
        /// Entities already handled during the current drag.
        /// </summary>
        protected List<EntityBase> CollectedItem = new List<EntityBase>();
        /// <summary>
        /// Entities waiting to start a job when the drag ends; null while none wait.
        /// </summary>
        protected List<EntityBase> startQueue;

        private int dragRecipeId;
        private readonly List<GameObject> hiddenItems = new List<GameObject>();

        /// <summary>
        /// Resolves the targets, reads what to show and opens the panel; an empty target set or
        /// nothing to do closes it instead.
        /// </summary>
        public void Init(EntityBase _entity)
        {
            UnsubscribeJobs();
            target = null;
            targets = null;
            targetJob = null;
            targetJobs = null;

            SetTargets(_entity);
            if (targets == null && target != null)
                targets = new[] { target };
            if (target == null && targets != null && targets.Length > 0)
                target = targets[0];
            if (targets == null || targets.Length == 0)
            {
                Close();
                return;
            }

            targetJobs = new ComponentJobQueueData[targets.Length];
            for (int i = 0; i < targets.Length; i++)
                targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();
            targetJob = target.GetData<ComponentJobQueueData>();

            var info = new FeedUIResult { HarvestActive = true, RecipesActive = true };
            SetUIInfo(ref info);
            // Opened before filling, so the icons are awake when they are set up.
            if (info.AutoClose || !Open())
            {
                Close();
                return;
            }
            Fill(info);

            var progress = GUIElement<WindowBase>.GetElement<UIProgressInterface>();
            if (info.ProgressbarTargets != null)
                progress.Show(info.ProgressbarTargets);
            else
                progress.Close();

            foreach (var job in targetJobs)
            {
                job.OnProduceBegin += OnProduceBegin;
                job.OnProduceFinish += OnProduceEnd;
            }
        }

        public override bool Open(EntityBase _entity)
        {
            Init(_entity);
            return IsOpened;
        }

        private void Fill(FeedUIResult _info)
        {
            var category = target.EntityData.Category;
            basket.gameObject.SetActive(_info.HarvestActive);
            if (_info.HarvestActive)
                basket.Init(_info.HarvestSprite, category, true);
            recipes.Clear();
            recipes.gameObject.SetActive(_info.RecipesActive);
            if (!_info.RecipesActive || _info.Receipes == null)
                return;
            for (int i = 0; i < _info.Receipes.Count; i++)
                recipes.GetItem<DragItemPrefab>(i).Init(_info.Receipes[i], category, true, _info.ShowRecipeComponent ? 0 : -1);
        }

        protected abstract void SetTargets(EntityBase _entity);

        protected abstract void SetUIInfo(ref FeedUIResult _info);

        /// <summary>
        /// Handles the object under the pointer while a recipe (id 0 and up) or the basket (a
        /// negative id) is dragged; true when the object took part.
        /// </summary>
        protected abstract bool DragHandle(GameObject _object, int _reciepeId);

        public override void OnOpen()
        {
            base.OnOpen();
            DragItemPrefab.OnDragStart += DragStarted;
            DragItemPrefab.OnDragEnd += DragEnded;
        }

        public override void OnClose()
        {
            DragItemPrefab.OnDragStart -= DragStarted;
            DragItemPrefab.OnDragEnd -= DragEnded;
            UnsubscribeJobs();
            ShowPanelAndItems();
            IsDragging = false;
            CollectedItem.Clear();
            StartQueueClear();
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Close();
            base.OnClose();
        }

        private void UnsubscribeJobs()
        {
            if (targetJobs == null)
                return;
            foreach (var job in targetJobs)
            {
                job.OnProduceBegin -= OnProduceBegin;
                job.OnProduceFinish -= OnProduceEnd;
            }
        }

        private void DragStarted(int _recipeId)
        {
            IsDragging = true;
            dragRecipeId = _recipeId;
            OnRecipeDragStart(_recipeId);
        }

        private void DragEnded(int _recipeId, bool _isCanceled)
        {
            IsDragging = false;
            OnRecipeeDragEnd(_recipeId, _isCanceled);
        }

        private void Update()
        {
            if (!IsDragging)
                return;
            var obj = GameCamera.ObjectUnderPointer();
            if (obj != null)
                DragHandle(obj, dragRecipeId);
        }

        protected virtual void OnRecipeDragStart(int _reciepeId)
        {
            CollectedItem.Clear();
        }

        protected virtual void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
        {
        }

        protected virtual void OnProduceBegin(ComponentJobQueueData _data, EntityJob _job)
        {
        }

        protected virtual void OnProduceEnd(ComponentJobQueueData _data, EntityJob _job)
        {
        }

        /// <summary>
        /// Hides the panel and every icon except the dragged one, which must stay active to get
        /// the end of its drag (so the panel stays when it holds that icon).
        /// </summary>
        protected void HidePanelAndItems()
        {
            if (panel.activeSelf && !HoldsDraggedIcon(panel))
            {
                panel.SetActive(false);
                hiddenItems.Add(panel);
            }
            foreach (var item in recipes)
                HideItem((DragItemPrefab)item);
            HideItem(basket);
        }

        private static bool HoldsDraggedIcon(GameObject _object)
        {
            foreach (var item in _object.GetComponentsInChildren<DragItemPrefab>())
            {
                if (item.IsDragging)
                    return true;
            }
            return false;
        }

        private void HideItem(DragItemPrefab _item)
        {
            if (_item.IsDragging || !_item.gameObject.activeSelf)
                return;
            _item.gameObject.SetActive(false);
            hiddenItems.Add(_item.gameObject);
        }

        protected void ShowPanelAndItems()
        {
            foreach (var item in hiddenItems)
            {
                item.SetActive(true);
            }
            hiddenItems.Clear();
        }

        protected bool IsInCollectedItem(EntityBase entity)
        {
            return CollectedItem.Contains(entity);
        }

        protected void AddInCollectedItem(EntityBase entity)
        {
            CollectedItem.AddOnce(entity);
        }

        /// <summary>
        /// Marks the entity, with a bubble of the icon, to start its job when the drag ends.
        /// </summary>
        protected void StartQueueAdd(EntityBase entity, Sprite icon)
        {
            if (startQueue == null)
                startQueue = new List<EntityBase>();
            startQueue.AddOnce(entity);
            Bubbles.ShowCustom(entity.BubbleNode, StartQueueBubble, Bubbles.BDrop(icon));
        }

        /// <summary>
        /// Tries again, for each waiting entity, to take the recipe's ingredients and queue its job.
        /// </summary>
        protected void StartQueueJobStart(int recipeId)
        {
            if (startQueue == null)
                return;
            foreach (var entity in startQueue)
            {
                var data = entity.GetData<ComponentJobQueueData>();
                var recipe = data.Settings.GetRecipe(recipeId);
                if (Player.Current.Items.RemoveItems(recipe.Components, entity.ViewGameObject, StatisticTag.RECIPE, DisplayType.Normal))
                    data.AddJob(recipe);
            }
        }

        protected void StartQueueClear()
        {
            if (startQueue == null)
                return;
            foreach (var entity in startQueue)
            {
                Bubbles.HideAll(entity.BubbleNode);
            }
            startQueue = null;
        }
    }
}
