using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Shows how full the job queues of a feed panel's targets are: one bar per queue, jobs over
    /// room (the queue slots plus the running job).
    /// </summary>
    public class UIProgressInterface : WindowBase
    {
        [SerializeField] private UIValueSlider[] bars = new UIValueSlider[0];

        private ComponentJobQueueData[] targets;

        internal void Show(ComponentJobQueueData[] _targets)
        {
            targets = _targets;
            if (IsOpened)
                Refresh();
            else
                Open();
        }

        public override void OnOpen()
        {
            base.OnOpen();
            Refresh();
        }

        private void Refresh()
        {
            for (int i = 0; i < bars.Length; i++)
            {
                var data = targets.Get(i, null);
                bars[i].gameObject.SetActive(data != null);
                if (data == null)
                    continue;
                bars[i].Set(data.GetJobs().Count, data.GetQueueSlots() + 1);
            }
        }
    }
}
