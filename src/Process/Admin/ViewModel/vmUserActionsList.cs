/*
 * Builds the action list by scanning samples, device tasks and per-task results for stamps between
 * FromDate and ToDate. Each creation or change stamp inside that range becomes a UserAction with
 * formatted text. The constructor fills the list for the last seven days. The view's Refresh
 * button reruns the scan after the dates are changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using Rotor.Process.Admin.Localization;
using Rotor.Process.Admin.View;
using Utilities.MVVM;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// The register of user actions in a period, newest first, read from the stamps the records carry: samples
    /// registered and changed, device tasks created and changed, results checked.
    /// </summary>
    public class vmUserActionsList : MultiViewWorkspace<viewUserActionsList>
    {
        public class UserAction
        {
            public DateTime Date { get; set; }
            public string User { get; set; }
            public string Action { get; set; }
        }

        public vmUserActionsList()
        {
            DisplayName = Menu.RotorUserMenuRes.UserActionsRegisterText;
            FromDate = DateTime.Today.AddDays(-7);
            ToDate = DateTime.Today;
            Refresh();
        }

        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        public IList<UserAction> Actions { get; private set; }

        public void Refresh()
        {
            // The range is half-open over whole days. It runs from From at 00:00 up to the start
            // of the day after To, so To's own day is included. For example, From = To = today
            // spans today 00:00 up to tomorrow 00:00.
            DateTime from = FromDate.Date, to = ToDate.Date.AddDays(1);
            var actions = new List<UserAction>();
            // The query takes records changed on or after the start and created before the end.
            // While ModifiedOn is never before CreatedOn, this catches every record with a stamp
            // in the range. Add then drops each stamp that falls outside it.
            foreach (var s in Sample.Find(o => o.ModifiedOn >= from && o.CreatedOn < to))
            {
                Add(actions, s.CreatedOn, s.CreatedBy, AdminRes.SampleRegisteredAction, s.DisplayingFullId, from, to);
                // A change entry appears only when the change stamp is later than creation, so an
                // untouched record gives just its registration entry.
                if (s.ModifiedOn > s.CreatedOn)
                    Add(actions, s.ModifiedOn, s.ModifiedBy, AdminRes.SampleChangedAction, s.DisplayingFullId, from, to);
            }
            foreach (var t in DeviceTask.Find(o => o.ModifiedOn >= from && o.CreatedOn < to))
            {
                Add(actions, t.CreatedOn, t.CreatedBy, AdminRes.TaskCreatedAction, t.Id, from, to);
                if (t.ModifiedOn > t.CreatedOn)
                    Add(actions, t.ModifiedOn, t.ModifiedBy, AdminRes.TaskChangedAction, t.Id, from, to);
            }
            // Results give only check entries. The query filters on the change date, and the Where
            // afterwards keeps only results changed after they were created.
            foreach (var r in SampleResult_ByTask.Find(o => o.ModifiedOn >= from && o.ModifiedOn < to).Where(o => o.ModifiedOn > o.CreatedOn))
            {
                // The subject is prefix, number and suffix joined with no separator.
                Add(actions, r.ModifiedOn, r.ModifiedBy, AdminRes.ResultCheckedAction, r.Prefix + r.Number + r.Suffix, from, to);
            }
            // Actions is replaced with a new list rather than edited, and the notice below makes
            // the view bind to it again.
            Actions = actions.OrderByDescending(o => o.Date).ToList();
            OnPropertyChanged("Actions");
        }

        private static void Add(List<UserAction> actions, DateTime date, string user, string format, object subject, DateTime from, DateTime to)
        {
            // Each stamp is tested against the same half-open range. The format string receives
            // the subject as its {0}.
            if (date >= from && date < to)
                actions.Add(new UserAction { Date = date, User = user, Action = string.Format(format, subject) });
        }
    }
}
