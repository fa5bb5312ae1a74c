/*
 * Walks a list of regions in order and hands out, one per MoveNext, those that pass its filters.
 * With each one it reports derived state: Visible, Protected, Selected, Evaluable and a vertical
 * TopCorrection. Non-single AreaRegions act as paired markers, a Top one opening a span and a
 * later non-Top one closing it. Depth counters carry a span's collapsed, protected, selected or
 * unevaluable effect onto every region up to the matching close. Construction and Reset put the
 * walk at its start, the only state in which filters may be set.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TalviMex.Manager;
#endregion

namespace TalviMex.Control {
    public sealed class RegionsEnumerator: IEnumerator, IEnumerator<RegionBase> {
        private int topCorrection;
        private bool visible;
        private bool evaluable;
        private bool _protected;
        private bool selected;
        private bool filterInvisible;
        private bool filterNonSelected;
        private bool filterNonEvaluable;
        /// <summary>
        /// Index window: indexes below filterAllBefore are still walked, so they update span
        /// counters, but are never handed out; filterAllAfter is the exclusive end of the walk.
        /// </summary>
        private int filterAllBefore;
        private int filterAllAfter;

        internal List<RegionBase> regions;
        /// <summary>
        /// Running sum of collapsed span heights passed so far (close Y minus open Y), copied into
        /// TopCorrection on each move to a new index.
        /// </summary>
        private int correction;
        private int prevCorrectionY;
        /// <summary>
        /// Each prevCounter field is the depth inside an open span of its kind: the opening top
        /// marker sets it to 1, each top marker inside raises it and each closing marker lowers it,
        /// so only the matching close brings it back to 0.
        /// </summary>
        private int prevCounterCollapsed;
        private int prevCounterSelected;
        private int prevCounterUnevaluable;
        private int prevCounterProtected;

        /// <summary> Dafault value is false.
        /// </summary>
        public bool FilterInvisible {
            get { return filterInvisible; }
            set {
                // Filters can change only while CurrentIndex is -1, before the first MoveNext or
                // after Reset; a finished walk leaves the index past the end, so setters then
                // throw until Reset.
                if (CurrentIndex != -1)
                    throw new InvalidOperationException(GlobalParams.FatalErrors[3]);
                
                filterInvisible = value;
            }
        }

        /// <summary> Dafault value is false.
        /// </summary>
        public bool FilterNonSelected {
            get { return filterNonSelected; }
            set {
                if (CurrentIndex != -1)
                    throw new InvalidOperationException(GlobalParams.FatalErrors[3]);
                
                filterNonSelected = value;
            }
        }

        /// <summary> Dafault value is false.
        /// </summary>
        public bool FilterNonEvaluable {
            get {
                return filterNonEvaluable;
            }
            set {
                if (CurrentIndex != -1)
                    throw new InvalidOperationException(GlobalParams.FatalErrors[3]);
                
                filterNonEvaluable = value;
            }
        }

        /// <summary> Dafault value is 0.
        /// </summary>
        public int FilterAllBefore {
            get {
                return filterAllBefore;
            }
            set {
                if (CurrentIndex != -1)
                    throw new InvalidOperationException(GlobalParams.FatalErrors[3]);
                
                filterAllBefore = value;
            }
        }

        /// <summary> Dafault value is regions.Count.
        /// </summary>
        public int FilterAllAfter {
            get {
                return filterAllAfter;
            }
            set {
                if (CurrentIndex != -1)
                    throw new InvalidOperationException(GlobalParams.FatalErrors[3]);
                
                // The given index becomes inclusive: 5 stores 6, so index 5 is still walked; 10 on
                // a 4-item list is clamped to 4.
                value++;
                filterAllAfter = value > regions.Count ? regions.Count : value;
            }
        }

        #region Constractors
        /// <summary>
        /// The caller's list is shared, not copied, and the walk stops at the Count taken here
        /// unless FilterAllAfter is set.
        /// </summary>
        public RegionsEnumerator(List<RegionBase> regions) {
            this.regions = regions;
            filterAllBefore = 0;
            filterAllAfter = regions.Count;
            filterInvisible = false;
            filterNonSelected = false;
            filterNonEvaluable = false;
            prevClone = false;
            prevCloneInactive = true;
            this.SetCurrentValues();
        }
        #endregion
        #region Properites
        public RegionBase Current {
            get { return currentRegion; }
        }
        private void SetCurrent(RegionBase c) {
            currentRegion = c;
        }

        private RegionBase currentRegion;

        public int CurrentIndex {
            get { return currentIndex; }
        }
        /// <summary>
        /// The SetCurrent overloads differ by argument: int sets CurrentIndex, RegionBase sets
        /// Current and bool sets Visible.
        /// </summary>
        private void SetCurrent(int c) {
            currentIndex = c;
        }

        private int currentIndex;

        public int LastIndex {
            get { return regions.Count-1; }
        }

        // Вертикальное смещение от границ AreaRegion
        public int TopCorrection {
            get { return topCorrection; }
        }

        private void SetCurrentTopCorrection(int c) {
            topCorrection = c;
        }

        public bool Visible {
            get { return visible; }
        }
        private void SetCurrent(bool c) {
            visible = c;
        }

        public bool Evaluable {
            get { return evaluable; }
        }
        private void SetCurrentEvaluable(bool c) {
            evaluable = c;
        }

        public bool Protected {
            get { return _protected; }
        }
        private void SetCurrentProtected(bool c) {
            _protected = c;
        }

        public bool Selected {
            get { return selected; }
        }
        private void SetCurrentSelected(bool c) {
            selected = c;
        }
        #endregion
        #region Methods
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each pair is one rejection rule; the rules test the
        /// state MoveNext derived, not the region's own properties. Only an accepted index changes
        /// Current.
        /// </summary>
        private bool ApplyFilters() {
            if (filterAllBefore > CurrentIndex
                ||
                !this.Visible && filterInvisible
                || this.Protected && prevClone
                || !this.Selected && filterNonSelected
                || !this.Evaluable && filterNonEvaluable
                    )
                return false;

            SetCurrent(regions[CurrentIndex]);

            // With prevClone, an unprotected AreaRegion with a password is handed out as its
            // CloneProtected() result instead of the list item.
            if (prevClone && !this.Protected && this.Current is AreaRegion && !string.IsNullOrEmpty(((AreaRegion)this.Current).Password))
                SetCurrent(((AreaRegion)this.Current).CloneProtected());

            return true;
        }

        /// <summary>
        /// For each index it derives Visible, Protected, Selected and Evaluable before filtering,
        /// so rejected regions still open and close spans. TopCorrection is taken on moving to an
        /// index, before that index's closing marker adds to correction.
        /// </summary>
        public bool MoveNext() {
            SetCurrent(CurrentIndex + 1);
            SetCurrentTopCorrection(correction);

            while (CurrentIndex < filterAllAfter) {
                if (prevCloneInactive && !regions[CurrentIndex].IsActivated) {
                    SetCurrent(CurrentIndex + 1);
                    SetCurrentTopCorrection(correction);
                    continue;
                }

                if (regions[CurrentIndex] is AreaRegion && !((AreaRegion)regions[CurrentIndex]).Single) {
                    AreaRegion area = (AreaRegion)regions[CurrentIndex];
                    if (area.Top) {
                        // Trace: a collapsed top at Y 100, a plain region, then the close at Y
                        // 180. The top stays visible, sets the count to 1 and records 100; the
                        // plain region is hidden; the close is hidden, brings the count to 0 and
                        // adds 80 to correction, which later regions report.
                        if (prevCounterCollapsed == 0 && area.Collapsed && prevCorrectionY == -1) {
                            SetCurrent(true);
                            prevCounterCollapsed++;
                            prevCorrectionY = area.Location.Y;
                        } else if (prevCounterCollapsed > 0) {
                            SetCurrent(false);
                            prevCounterCollapsed++;
                        } else
                            SetCurrent(true);

                        // A collapsed top with a password is itself reported unprotected while
                        // regions up to its close are protected; outside a span, an uncollapsed
                        // top just reports whether it has a password.
                        if (prevCounterProtected == 0 && area.Collapsed && !string.IsNullOrEmpty(area.Password)) {
                            SetCurrentProtected(false);
                            prevCounterProtected++;
                        } else if (prevCounterProtected > 0) {
                            SetCurrentProtected(true);
                            prevCounterProtected++;
                        } else
                            SetCurrentProtected(!string.IsNullOrEmpty(area.Password));

                        // A collapsed, selected top marks every region up to its close as
                        // selected.
                        if (prevCounterSelected > 0 || (prevCounterSelected == 0 && area.Collapsed && area.Selected)) {
                            SetCurrentSelected(true);
                            prevCounterSelected++;
                        } else
                            SetCurrentSelected(area.Selected);

                        // Unlike the other spans, this one opens on any non-evaluable top,
                        // collapsed or not.
                        if (prevCounterUnevaluable == 0 && !area.Evaluable) {
                            SetCurrentEvaluable(false);
                            prevCounterUnevaluable++;
                        } else {
                            if (prevCounterUnevaluable > 0)
                                prevCounterUnevaluable++;

                            SetCurrentEvaluable(false);
                        }
                    } else {
                        if (prevCounterCollapsed > 0) {
                            SetCurrent(false);
                            prevCounterCollapsed--;
                            if (prevCounterCollapsed == 0) {
                                correction += area.Location.Y - prevCorrectionY;
                                prevCorrectionY = -1;
                            }
                        } else
                            SetCurrent(true);

                        if (prevCounterProtected > 0) {
                            SetCurrentProtected(true);
                            prevCounterProtected--;
                        } else
                            SetCurrentProtected(false);

                        if (prevCounterSelected > 0) {
                            SetCurrentSelected(true);
                            prevCounterSelected--;
                        } else
                            SetCurrentSelected(area.Selected);

                        if (prevCounterUnevaluable > 0) {
                            SetCurrentEvaluable(false);
                            prevCounterUnevaluable--;
                        } else {
                            SetCurrentEvaluable(false);
                        }
                    }
                } else {
                    // Plain regions and single areas open no span; inside one they inherit its
                    // state, else report their own Selected and, only for a RegionEvaluable, its
                    // Evaluable.
                    if (prevCounterCollapsed > 0)
                        SetCurrent(false);
                    else
                        SetCurrent(true);

                    if (prevCounterProtected > 0)
                        SetCurrentProtected(true);
                    else
                        SetCurrentProtected(false);

                    if (prevCounterSelected > 0)
                        SetCurrentSelected(true);
                    else
                        this.SetCurrentSelected(regions[CurrentIndex].Selected);

                    if (prevCounterUnevaluable > 0)
                        SetCurrentEvaluable(false);
                    else
                        this.SetCurrentEvaluable(regions[CurrentIndex] is RegionEvaluable && ((RegionEvaluable)regions[CurrentIndex]).Evaluable);
                }
                if (ApplyFilters())
                    return true;

                SetCurrent(CurrentIndex + 1);
                SetCurrentTopCorrection(correction);
            }

            // Current becomes null, but CurrentIndex stays past the end, so later MoveNext calls
            // return false until Reset.
            SetCurrent(null);
            return false;
        }
        /// <summary>
        /// Clears the walk state but keeps filters, prevClone and prevCloneInactive; Protected,
        /// Selected and Evaluable are left alone because MoveNext sets all four derived values for
        /// each index before filtering.
        /// </summary>
        private void SetCurrentValues() {
            SetCurrent(-1);
            SetCurrent(null);
            correction = 0;
            SetCurrent(false);
            SetCurrentTopCorrection(0);
            prevCounterCollapsed = 0;
            prevCounterSelected = 0;
            prevCounterUnevaluable = 0;
            prevCounterProtected = 0;
            prevCorrectionY = -1;
        }
        #endregion
        #region IEnumerable
        /// <summary>
        /// Returns this instance, so two loops over it share one position; call Reset between
        /// walks.
        /// </summary>
        public IEnumerator<RegionBase> GetEnumerator() {
            return this;
        }
        #endregion
        #region IEnumerator
        RegionBase IEnumerator<RegionBase>.Current {
            get { return this.Current; }
        }

        object IEnumerator.Current {
            get { return this.Current; }
        }

        bool IEnumerator.MoveNext() {
            return this.MoveNext();
        }

        void IEnumerator.Reset() {
            SetCurrentValues();
        }

        void IDisposable.Dispose() {
            
        }
        #endregion

        internal bool prevClone;
        /// <summary>
        /// When true, the default, inactive regions are skipped before any span bookkeeping, so
        /// their markers open or close nothing.
        /// </summary>
        internal bool prevCloneInactive;
    }
}
