/*
 * Models a hyperlink attached to a hot spot: a url, a target, a post-back URL, six script handler
 * strings and two bit flags. Every assignment is recorded in a PropertyManager under a fixed
 * index, so that set and dirty state can be saved, restored and reset. Public setters store the
 * value through the manager and then resync derived state: FixSyncUrl keeps the ExpandMacros bit
 * matching whether url contains macros, and FixUrls tells the host that a URL exists. Init or the
 * clone method attaches the owner and host, and until both are present ExpandUrl returns text
 * unchanged. Save and Load move the same values by key, storing either the Reload bool
 * (human-readable style) or the whole flag mask (compact style).
 */
using System;
using System.ComponentModel;
using System.IO;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand the link into its public properties,
    /// with ToString supplying the text shown on the collapsed row.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class Link : IPropertyManagerContainer, ILink, IPersistable, ICloneable
    {
        #region Constructors

        /// <summary>
        /// Leaves owner and host null, so FinalUrl skips host resolution and macro expansion, and
        /// FixUrls does nothing until Init is called.
        /// </summary>
        public Link()
        {
        }

        /// <summary>
        /// Equivalent to the parameterless constructor followed by Init with the same arguments.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [HiddenAPI]
        public Link(IHotSpot owner, ILinkHost host)
        {
            Init(owner, host);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [HiddenAPI]
        public void Init(IHotSpot owner, ILinkHost host)
        {
            // Init may also follow the parameterless constructor. Running FixUrls after the host
            // is stored means a url or post-back URL assigned before any host existed is still
            // reported to the new host.
            this.owner = owner;
            this.host  = host;
            FixUrls();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Private wrapper over the flags field, used by Reload, ResetFlags, ResetReload and
        /// FixSyncUrl. ExpandUrl reads the field directly instead.
        /// </summary>
        private LinkFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        string ILink.FinalUrl
        {
            // Resolves url through the host when one is attached, then hands the result to
            // ExpandUrl, which expands macros only when ExpandMacros is set and both owner and
            // host are present. A null or empty url is returned as is, without calling the host.
            // Example: with no host, a url containing macros comes back unresolved and unexpanded.
            get
            {
                if (!string.IsNullOrEmpty(url))
                {
                    string finalUrl = url;

                    if (host != null)
                    {
                        finalUrl = host.ResolveUrl(url);
                    }

                    return ExpandUrl(finalUrl);
                }

                return url;
            }
        }

        /// <summary>
        /// Url and each script handler count only when they are non-empty.
        /// </summary>
        bool ILink.IsEmpty
        {
            // Target, PostBackUrl and Reload are not consulted, so a link that holds only a target
            // still reports empty.
            get
            {
                if (!string.IsNullOrEmpty(url))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onMouseOver))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onMouseOut))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onClick))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onMouseDown))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onMouseUp))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(onContextMenu))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Sets ExpandMacros when FormatStringExpander finds macros in the current url and clears
        /// it otherwise. The bit is written through Flags without propertyManager.Set, so this step
        /// does not mark Flags2 as set.
        /// </summary>
        private void FixSyncUrl()
        {
            if (FormatStringExpander.ContainsMacros(url))
            {
                Flags |= LinkFlags.ExpandMacros;
            }
            else
            {
                Flags &= ~LinkFlags.ExpandMacros;
            }
        }

        /// <summary>
        /// Only ever raises HasUrls to true; setting url and postBackUrl back to null does not
        /// lower it. The test is for null, not emptiness, so an empty string counts as a URL here.
        /// </summary>
        private void FixUrls()
        {
            if (host == null)
            {
                return;
            }

            if (url != null || postBackUrl != null)
            {
                host.HasUrls = true;
            }
        }

        ILink ILink.Clone(IHotSpot owner, ILinkHost host)
        {
            // MemberwiseClone copies every field as it stands: strings, flags and the
            // propertyManager reference alike. Only owner and host are then replaced with the
            // arguments.
            var clone = (Link)MemberwiseClone();

            clone.owner = owner;
            clone.host  = host;

            return clone;
        }

        internal string ExpandUrl(string text)
        {
            // All three conditions are required; if any one fails, the text passes through
            // unchanged. The bit reflects the most recent FixSyncUrl or flag assignment.
            if (owner != null && host != null && (flags & LinkFlags.ExpandMacros) != 0)
            {
                return host.ExpandMacros(text, owner);
            }

            return text;
        }

        /// <summary>
        /// The expandable type converter shows this fixed text as the collapsed value in a property
        /// grid, whatever the url holds.
        /// </summary>
        public override string ToString()
        {
            return "Hyperlink";
        }

        [DefaultValue(null)]
        [NotifyParentProperty(true)]
        [LocalizedDescription("Link.Url")]
        public string Url
        {
            get { return url; }

            set
            {
                // Set records the value under Url2 and returns what is to be stored. Both resync
                // steps run after the field is assigned, because both read the field rather than
                // the incoming value.
                url = propertyManager.Set(value, PropertyIndex.Url2);

                FixSyncUrl();
                FixUrls();
            }
        }

        [NotifyParentProperty(true)]
        [LocalizedDescription("Link.Target")]
        [DefaultValue(null)]
        public string Target
        {
            get { return target; }

            set
            {
                // Target has no derived state, so unlike Url it triggers no resync.
                target = propertyManager.Set(value, PropertyIndex.Target2);
            }
        }

        [NotifyParentProperty(true)]
        [LocalizedDescription("Link.Reload")]
        [DefaultValue(false)]
        public bool Reload
        {
            get
            {
                // Reload has no field of its own; it is the ReloadRequested bit of the flag mask.
                return (Flags & LinkFlags.ReloadRequested) != 0;
            }

            set
            {
                LinkFlags flags;

                // The bool returned by Set decides the bit. Example: with flags at 1
                // (ExpandMacros), setting true gives 3 and setting false gives 1 again.
                if (propertyManager.Set(value, PropertyIndex.Reload2))
                {
                    flags = Flags;
                    flags |= LinkFlags.ReloadRequested;
                }
                else
                {
                    flags = Flags;
                    flags &= ~LinkFlags.ReloadRequested;
                }

                // Recording the new mask under Flags2 as well means a compact Save, which writes
                // only Flags, still carries the reload bit.
                Flags = propertyManager.Set(flags, PropertyIndex.Flags2);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(null)]
        [NotifyParentProperty(true)]
        [LocalizedDescription("Link.Url")]
        [HiddenAPI]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string PostBackUrl
        {
            get { return postBackUrl; }

            set
            {
                postBackUrl = propertyManager.Set(value, PropertyIndex.PostBackUrl2);

                // Only FixUrls follows here, since the macro bit depends on url alone and is not
                // touched by a post-back URL.
                FixUrls();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [HiddenAPI]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string OnMouseOver
        {
            get { return onMouseOver; }

            set
            {
                // Each handler setter records its value under its own index and then runs
                // FixSyncUrl. That call re-reads url, so the ExpandMacros bit changes only if
                // url's macro content differs from the last sync.
                onMouseOver = propertyManager.Set(value, PropertyIndex.OnMouseOver2);

                FixSyncUrl();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HiddenAPI]
        [Browsable(false)]
        public string OnMouseOut
        {
            get { return onMouseOut; }

            set
            {
                // Same store-then-resync pattern as OnMouseOver, under the OnMouseOut2 slot.
                onMouseOut = propertyManager.Set(value, PropertyIndex.OnMouseOut2);

                FixSyncUrl();
            }
        }

        [HiddenAPI]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public string OnClick
        {
            get { return onClick; }

            set
            {
                // Same store-then-resync pattern, under the OnClick2 slot.
                onClick = propertyManager.Set(value, PropertyIndex.OnClick2);

                FixSyncUrl();
            }
        }

        [HiddenAPI]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string OnMouseDown
        {
            get { return onMouseDown; }

            set
            {
                // Same store-then-resync pattern, under the OnMouseDown2 slot.
                onMouseDown = propertyManager.Set(value, PropertyIndex.OnMouseDown2);

                FixSyncUrl();
            }
        }

        [HiddenAPI]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string OnMouseUp
        {
            get { return onMouseUp; }

            set
            {
                // Same store-then-resync pattern, under the OnMouseUp2 slot.
                onMouseUp = propertyManager.Set(value, PropertyIndex.OnMouseUp2);

                FixSyncUrl();
            }
        }

        [Browsable(false)]
        [HiddenAPI]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string OnContextMenu
        {
            get { return onContextMenu; }

            set
            {
                // Same store-then-resync pattern, under the OnContextMenu2 slot.
                onContextMenu = propertyManager.Set(value, PropertyIndex.OnContextMenu2);

                FixSyncUrl();
            }
        }

        object ICloneable.Clone()
        {
            // Passes the current owner and host, so the copy stays attached to the same hot spot
            // and host as the original.
            return ((ILink)this).Clone(owner, host);
        }

        #endregion

        //---------------------------------------------------------------
        #region IPropertyManagerContainer Members

        PropertyManager.ContainerCollection IPropertyManagerContainer.PropertyManagers
        {
            // A link holds no nested property-manager containers, so null is returned instead of a
            // collection.
            get { return null; }
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int flagStart, int scanStart, bool isSubObject, out bool isAnySet, out bool isAnyDirty)
        {
            Resolve(writer, flagStart, scanStart, isSubObject, out isAnySet, out isAnyDirty);
        }

        private void Resolve(BinaryWriter writer, int flagStart, int scanStart, bool isSubObject, out bool isAnySet, out bool isAnyDirty)
        {
            // The manager writes this link's state at the given flag and scan offsets first. The
            // set and dirty summaries reported through the out parameters are then read from the
            // manager.
            this.propertyManager.SaveState(writer, flagStart, scanStart);

            isAnySet   = propertyManager.IsAnySet;
            isAnyDirty = propertyManager.IsAnyDirty;
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int flagStart, int scanStart, bool isSubObject)
        {
            Restore(reader, flagStart, scanStart, isSubObject);
        }

        private void Restore(BinaryReader reader, int flagStart, int scanStart, bool isSubObject)
        {
            // Counterpart of Resolve: the manager reads its state from the reader using the
            // offsets passed in.
            this.propertyManager.RestoreFromState(reader, flagStart, scanStart);
        }

        void IPropertyManagerContainer.ResetDirty()
        {
            ResetDirty();
        }

        private void ResetDirty()
        {
            // ResetDirty and MakeSetDirty only forward to the manager; the link keeps no dirty
            // state of its own.
            this.propertyManager.ResetDirty();
        }

        void IPropertyManagerContainer.MakeSetDirty()
        {
            MakeSetDirty();
        }

        private void MakeSetDirty()
        {
            this.propertyManager.MakeSetDirty();
        }

        #endregion

        //---------------------------------------------------------------
        #region PropertyManager accessors

        // interface IPersistable

        void IPersistable.Save(IPersistWriter writer)
        {
            Save(writer);
        }

        private void Save(IPersistWriter writer)
        {
            // Manager state is written before any value. Each key that follows is written only
            // when the manager says its index should be serialized for this writer.
            this.propertyManager.Save(writer);

            bool humanReadable = ((writer.Style & PersistableStyle.HumanReadable) != 0);

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.Url2))
            {
                writer.Write("Url", url);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.Target2))
            {
                writer.Write("Target", target);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.PostBackUrl2))
            {
                writer.Write("PostBackUrl", postBackUrl);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnMouseOver2))
            {
                writer.Write("OnMouseOver", onMouseOver);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnMouseOut2))
            {
                writer.Write("OnMouseOut", onMouseOut);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnClick2))
            {
                writer.Write("OnClick", onClick);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnMouseDown2))
            {
                writer.Write("OnMouseDown", onMouseDown);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnMouseUp2))
            {
                writer.Write("OnMouseUp", onMouseUp);
            }

            if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.OnContextMenu2))
            {
                writer.Write("OnContextMenu", onContextMenu);
            }

            // Human-readable output stores only the Reload bool. Compact output stores the whole
            // Flags value instead; Load derives the ExpandMacros bit from the Url in both styles.
            if (humanReadable)
            {
                if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.Reload2))
                {
                    writer.Write("Reload", Reload);
                }
            }
            else
            {
                if (this.propertyManager.ShouldSerialize(writer, PropertyIndex.Flags2))
                {
                    // Casting through int and widening to ulong writes the raw mask. For example,
                    // ExpandMacros plus ReloadRequested is written as 3.
                    writer.WriteEnum("Flags", (ulong)(int)Flags, typeof(LinkFlags));
                }
            }
        }

        void IPersistable.Load(IPersistReader reader)
        {
            Load(reader);
        }

        private void Load(IPersistReader reader)
        {
            // Mirrors Save key by key. A found key is stored through the manager. A key that is
            // missing, or that the manager skips, resets the value to its default unless the
            // reader style includes KeepOldValues.
            this.propertyManager.Load(reader);

            bool humanReadable = ((reader.Style & PersistableStyle.HumanReadable) != 0);
            bool keepOldValues = ((reader.Style & PersistableStyle.KeepOldValues) != 0);

            // found is cleared before every block, so a hit on one key never spares the next
            // property from its reset.
            bool found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.Url2))
            {
                string url = null;

                found = reader.Read("Url", ref url);
                
                if (found)
                {
                    // Fields are assigned directly rather than through the public setters, so the
                    // per-value resync is skipped. The single FixSyncUrl at the end recomputes the
                    // macro bit once url is final.
                    this.url = propertyManager.Set(url, PropertyIndex.Url2);
                }
            }

            // Example: with KeepOldValues and no Url key, the current url stays. Without
            // KeepOldValues, ResetUrl sets it to null.
            if (!found && keepOldValues == false)
            {
                ResetUrl();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.Target2))
            {
                string target = null;

                found = reader.Read("Target", ref target);

                if (found)
                {
                    this.target = propertyManager.Set(target, PropertyIndex.Target2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetTarget();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.PostBackUrl2))
            {
                string postBackUrl = null;

                found = reader.Read("PostBackUrl", ref postBackUrl);

                if (found)
                {
                    this.postBackUrl = propertyManager.Set(postBackUrl, PropertyIndex.PostBackUrl2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetPostBackUrl();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnMouseOver2))
            {
                string onMouseOver = null;

                found = reader.Read("OnMouseOver", ref onMouseOver);

                if (found)
                {
                    this.onMouseOver = propertyManager.Set(onMouseOver, PropertyIndex.OnMouseOver2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnMouseOver();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnMouseOut2))
            {
                string onMouseOut = null;

                found = reader.Read("OnMouseOut", ref onMouseOut);

                if (found)
                {
                    this.onMouseOut = propertyManager.Set(onMouseOut, PropertyIndex.OnMouseOut2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnMouseOut();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnClick2))
            {
                string onClick = null;

                found = reader.Read("OnClick", ref onClick);

                if (found)
                {
                    this.onClick = propertyManager.Set(onClick, PropertyIndex.OnClick2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnClick();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnMouseDown2))
            {
                string onMouseDown = null;

                found = reader.Read("OnMouseDown", ref onMouseDown);

                if (found)
                {
                    this.onMouseDown = propertyManager.Set(onMouseDown, PropertyIndex.OnMouseDown2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnMouseDown();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnMouseUp2))
            {
                string onMouseUp = null;

                found = reader.Read("OnMouseUp", ref onMouseUp);

                if (found)
                {
                    this.onMouseUp = propertyManager.Set(onMouseUp, PropertyIndex.OnMouseUp2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnMouseUp();
            }

            found = false;

            if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.OnContextMenu2))
            {
                string onContextMenu = null;

                found = reader.Read("OnContextMenu", ref onContextMenu);

                if (found)
                {
                    this.onContextMenu = propertyManager.Set(onContextMenu, PropertyIndex.OnContextMenu2);
                }
            }

            if (!found && keepOldValues == false)
            {
                ResetOnContextMenu();
            }

            found = false;

            if (humanReadable)
            {
                if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.Reload2))
                {
                    bool reload = false;

                    found = reader.Read("Reload", ref reload);

                    // The setter records both Reload2 and Flags2, so a compact Save writes the
                    // flags too. When the key is missing, the current bits stay as they are,
                    // unless the reset below runs.
                    if (found)
                    {
                        Reload = reload;
                    }
                }

                // found also stays false when the manager skips Reload2, so the reset runs in that
                // case too.
                if (!found && keepOldValues == false)
                {
                    // ResetReload clears only ReloadRequested and keeps ExpandMacros.
                    ResetReload();
                }
            }
            else
            {
                if (this.propertyManager.ShouldSerialize(reader, PropertyIndex.Flags2))
                {
                    // ReadEnum reports whether the key was present through found. The value is
                    // cast back through int to the flag enum.
                    LinkFlags flags = (LinkFlags)(int)reader.ReadEnum("Flags", typeof(LinkFlags), out found);

                    if (found)
                    {
                        // The loaded mask may carry any ExpandMacros bit; the final FixSyncUrl
                        // replaces it with one derived from the loaded url.
                        Flags = this.propertyManager.Set(flags, PropertyIndex.Flags2);
                    }
                }

                if (!found && keepOldValues == false)
                {
                    // Clears both bits, including ExpandMacros, which FixSyncUrl restores below if
                    // the url still contains macros.
                    ResetFlags();
                }
            }

            // Runs last so that the ExpandMacros bit reflects the url as loaded, whichever flag
            // bits the stream supplied and whichever resets ran.
            FixSyncUrl();
        }

        /// <summary>
        /// The designer and property grid find ShouldSerialize and Reset methods by name through
        /// reflection. Each pair below reports, or clears, the manager's set state for one index.
        /// </summary>
        private bool ShouldSerializeUrl()
        {
            return this.propertyManager.IsSet(PropertyIndex.Url2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetUrl()
        {
            // Reset clears the Url2 entry in the manager and returns the default given, null,
            // which becomes the field value.
            this.url = propertyManager.Reset<string>(PropertyIndex.Url2, null);
        }

        private bool ShouldSerializeTarget()
        {
            return this.propertyManager.IsSet(PropertyIndex.Target2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetTarget()
        {
            // The same reset pattern, applied to Target2; the other string resets below follow it
            // too.
            this.target = propertyManager.Reset<string>(PropertyIndex.Target2, null);
        }

        private bool ShouldSerializePostBackUrl()
        {
            return this.propertyManager.IsSet(PropertyIndex.PostBackUrl2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetPostBackUrl()
        {
            this.postBackUrl = propertyManager.Reset<string>(PropertyIndex.PostBackUrl2, null);
        }

        private bool ShouldSerializeOnMouseOver()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnMouseOver2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnMouseOver()
        {
            this.onMouseOver = propertyManager.Reset<string>(PropertyIndex.OnMouseOver2, null);
        }

        private bool ShouldSerializeOnMouseOut()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnMouseOut2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnMouseOut()
        {
            this.onMouseOut = propertyManager.Reset<string>(PropertyIndex.OnMouseOut2, null);
        }

        private bool ShouldSerializeOnClick()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnClick2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnClick()
        {
            this.onClick = propertyManager.Reset<string>(PropertyIndex.OnClick2, null);
        }

        private bool ShouldSerializeOnMouseDown()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnMouseDown2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnMouseDown()
        {
            this.onMouseDown = propertyManager.Reset<string>(PropertyIndex.OnMouseDown2, null);
        }

        private bool ShouldSerializeOnMouseUp()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnMouseUp2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnMouseUp()
        {
            this.onMouseUp = propertyManager.Reset<string>(PropertyIndex.OnMouseUp2, null);
        }

        private bool ShouldSerializeOnContextMenu()
        {
            return this.propertyManager.IsSet(PropertyIndex.OnContextMenu2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetOnContextMenu()
        {
            this.onContextMenu = propertyManager.Reset<string>(PropertyIndex.OnContextMenu2, null);
        }

        private bool ShouldSerializeFlags()
        {
            return this.propertyManager.IsSet(PropertyIndex.Flags2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetFlags()
        {
            // Resets the whole mask to zero, dropping ExpandMacros as well as ReloadRequested.
            Flags = propertyManager.Reset<LinkFlags>(PropertyIndex.Flags2, (LinkFlags)0);
        }

        private bool ShouldSerializeReload()
        {
            return this.propertyManager.IsSet(PropertyIndex.Reload2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetReload()
        {
            // Passes the current mask with only ReloadRequested cleared as the default, so
            // ExpandMacros survives. Example: flags 3 becomes 1.
            Flags = propertyManager.Reset<LinkFlags>(PropertyIndex.Reload2, Flags & ~LinkFlags.ReloadRequested);
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Slot numbers in the manager. Each value matches the position of the same name in
        /// propertyNames, so the two lists must be changed together when a property is added.
        /// </summary>
        private static class PropertyIndex
        {
            public const int Url2           = 0;  // url
            public const int Target2        = 1;  // target
            public const int PostBackUrl2   = 2;  // postBackUrl
            public const int OnMouseOver2   = 3;  // onMouseOver
            public const int OnMouseOut2    = 4;  // onMouseOut
            public const int OnClick2       = 5;  // onClick
            public const int OnMouseDown2   = 6;  // onMouseDown
            public const int OnMouseUp2     = 7;  // onMouseUp
            public const int OnContextMenu2 = 8;  // onContextMenu
            public const int Flags2         = 9;  // flags
            public const int Reload2        = 10; // reload
        }

        /// <summary>
        /// Names handed to the manager, in slot order; Save and Load use the same strings as
        /// persistence keys.
        /// </summary>
        private readonly static string[] propertyNames = new string[]
        {
            "Url",           // 0
            "Target",        // 1
            "PostBackUrl",   // 2
            "OnMouseOver",   // 3
            "OnMouseOut",    // 4
            "OnClick",       // 5
            "OnMouseDown",   // 6
            "OnMouseUp",     // 7
            "OnContextMenu", // 8
            "Flags",         // 9
            "Reload"         // 10
        };

        /// <summary>
        /// Each new instance builds its own manager from the shared static name list; the second
        /// argument is an empty int array.
        /// </summary>
        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[0]);

        /// <summary>
        /// Bit values, combined with | and tested with &amp;. Compact Save writes the combined
        /// integer.
        /// </summary>
        private enum LinkFlags
        {
            ExpandMacros    = 1, // expand macros in URL
            ReloadRequested = 2  // reload
        };

        private string              url;
        /// <summary>
        /// owner and host are null until Init or the clone method sets them. Every use of host
        /// checks it for null first, and ExpandUrl also checks owner.
        /// </summary>
        private IHotSpot            owner;
        private string              target;
        private ILinkHost           host;
        private string              postBackUrl;
        private string              onMouseOver;
        private string              onMouseOut;
        private string              onClick;
        private string              onMouseDown;
        private string              onMouseUp;
        private string              onContextMenu;
        /// <summary>
        /// Holds ExpandMacros, derived from url, and ReloadRequested, exposed as Reload.
        /// </summary>
        private LinkFlags           flags;

        #endregion
    }
}
