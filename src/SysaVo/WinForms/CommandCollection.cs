/*
 * Holds a set of Command objects described by a binary "Commands" resource and a shared horizontal
 * strip of pictures, and routes UI pushes through them. Init reads the resource command count and
 * id range; after that, slots below m_resourceCount map directly to ids starting at m_minId, and
 * slots appended by Add or Merge are found by a linear search. Resource commands are created on
 * first access by GetOrCreateCommand, reading from the shared reader state in cmdResources.
 * PushCommandCore updates check states and raises CommandChange, and PushCommand then raises
 * CommandEvent or shows a menu through the static ICommandUI set via CmdUI. The Changed and
 * Pending flags record edits for Save and GetDirtyCommands.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Globalization;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms
{
  /// <summary>
  /// A collection of <see cref="Command"/>s.
  /// </summary>

  public sealed class CommandCollection: MarshalByRefObject, ICollection<Command>, IEnumerable<Command>, ICollection, IEnumerable, ICommandCollection, IDisposable, IPersistable
    {
    #region fields
    /// <summary>
    /// Current resource set, stream and reader, passed by ref into Command constructors and
    /// Command.Init so they read from whichever reader is set at that moment.
    /// </summary>
    private ResourceReaderState cmdResources;
    /// <summary>
    /// Number of used slots in m_commands; the array can be longer because Add grows it in steps of
    /// 10.
    /// </summary>
    private int m_count;
    /// <summary>
    /// Number of commands described by the resource stream; slot i below this count holds the
    /// command with id m_minId + i.
    /// </summary>
    private int m_resourceCount;
    private Command[] m_commands;
    /// <summary>
    /// Inclusive id range tested by IsIdInRange, which decides between Changed and Pending in
    /// UpdateDirtyFlags.
    /// </summary>
    private int m_minId;
    private int m_maxId;
    /// <summary>
    /// Reserved id block: ReserveCommands hands out ids from m_reservedItemsMax upward, and
    /// ResetReserved moves the top back to m_reservedItems.
    /// </summary>
    private int m_reservedItems;
    private int m_reservedItemsMax;
    /// <summary>
    /// Picture strip; each picture is m_imgLen pixels wide, so picture k starts at x = k *
    /// m_imgLen.
    /// </summary>
    private Image m_bitmap;
    private int m_imgLen;
    private int m_bitmapHeight;
    private ICommandPaint m_painter;
    private CommandFlags m_flags;
    /// <summary>
    /// Static, so the UI and client mode are shared by every collection; both are set through
    /// CmdUI.
    /// </summary>
    private static ICommandUI m_cmdUI;
    private static bool m_isClient;
    private CultureInfo m_culture;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <b>CommandCollection</b> class.
    /// </summary>

    public CommandCollection()
      {
      m_painter=new PaintXP();
      m_culture=CultureInfo.InvariantCulture;
      // Interactive is the only flag set at construction; the dirty flags start cleared.
      m_flags=CommandFlags.Interactive; // Default
      }
      
    #region disposing
    [HiddenAPI]
    public void Dispose()
      {
      if (m_painter!=null) {
        m_painter.Dispose();
        m_painter=null;
      }
      if (m_bitmap!=null) {
        m_bitmap.Dispose();
        m_bitmap=null;
      }
      // The reader and stream exist only after Init or Merge has set them, so they are closed only
      // when a reader is present.
      if (cmdResources.GetReader()!=null) {
        cmdResources.GetReader().Close();
        cmdResources.GetStream().Close();
      }
      }
      #endregion
      #region IPersistable Members
    void IPersistable.Save(IPersistWriter writer)
      {
      // Flags are written first because Load uses them to decide whether a command list and a
      // picture follow.
      writer.WriteEnum("Flags",(ulong)m_flags,typeof(CommandFlags));
      if ((m_flags & (CommandFlags.Changed | CommandFlags.Pending))!=0) {
        // Changed means a command inside the resource id range was edited, so every slot from 0 is
        // scanned; with only Pending, the scan starts at m_resourceCount, where the appended
        // commands begin.
        int first=((m_flags & CommandFlags.Changed)!=0)? 0 : m_resourceCount;
        // The total count is written so that Load can grow its array before it places commands by
        // index.
        writer.Write("CommandCount",m_count);
        for (int i=first;i < m_count;i++) {
          Command cc=m_commands[i];
          if (cc!=null && (cc.State & CommandStates.Dirty)!=0) {
            writer.WriteObject("Command",cc,typeof(Command));
            }
          }
        // A command built with -1 is written last as an end marker; Load stops reading when a
        // loaded command's Index is -1.
        writer.WriteObject("Command",new Command(this,-1,0),typeof(Command));
        }
      // The picture is saved only when ImageLoaded was set by ReplaceImage or AppendImage while
      // dirty tracking was on.
      if ((m_flags & CommandFlags.ImageLoaded)!=0) {
        writer.Write("Picture",m_bitmap);
        }
      }
    void IPersistable.Load(IPersistReader reader)
      {
      bool isNeeded;
      // The stored flags replace the current ones only when the reader reports that the value was
      // present.
      ulong flags=reader.ReadEnum("Flags",typeof(CommandFlags),out isNeeded);
      if (isNeeded) {
        m_flags=(CommandFlags)flags;
        }
      if ((m_flags & (CommandFlags.Changed | CommandFlags.Pending))!=0) {
        int n=0;
        reader.Read("CommandCount",ref n);
        // The array is grown, keeping existing commands, only when the saved count is larger;
        // m_count then takes the saved value in either case.
        if (n > m_count) {
          SetCommandCount(n);
          }
        m_count=n;
        // Reads commands until the end marker, putting each one into the slot given by its own
        // Index.
        for (;;) {
          Command cc=new Command(this);
          reader.ReadObject("Command",cc,typeof(Command),out isNeeded);
          if (cc.Index==-1)
            break;
          m_commands[cc.Index]=cc;
          }
        }
      if ((m_flags & CommandFlags.ImageLoaded)!=0) {
        reader.Read("Picture",ref m_bitmap);
        }
      }
      #endregion
      #region resource loading
    private Image GetImage(string key)
      {
      return (Image)cmdResources.GetResourceSet().GetObject(key);
      }
    private void InitBitmap()
      {
      // The strip is fetched from the resource key "Image" only if no bitmap exists yet, such as
      // one already restored by Load.
      if (m_bitmap==null) {
        m_bitmap=GetImage("Image");
        }
      m_bitmapHeight=m_bitmap.Size.Height;
      // The painter gets the strip together with the per-picture width from Init and the strip
      // height.
      m_painter.SetImage(m_bitmap,m_imgLen,m_bitmapHeight);
      }
    private void SetCommandCount(int count)
      {
      // The new array has exactly count slots, and the first m_count entries are copied, so count
      // must be at least m_count or Array.Copy throws.
      Command[] commands=new Command[count];
      if (m_commands!=null) {
        Array.Copy(m_commands,0,commands,0,m_count);
        }
      m_commands=commands;
      }
    #endregion
    #region internal: Resource loading
    internal bool IsIdInRange(int id)
      {
      bool isValid=(id>=m_minId && id<=m_maxId);
      return isValid;
      }
    internal bool IsReservedId(int itemIndex)
      {
      // Inclusive on both ends; for example, with m_reservedItems 5000 and m_reservedItemsMax
      // 5003, indexes 5000 through 5003 pass.
      bool isValid=(itemIndex>=m_reservedItems && itemIndex<=m_reservedItemsMax);
      return isValid;
      }
    internal bool UpdateDirtyFlags(int id)
      {
      // When SuppressDirty is on, no flag is set and false is returned.
      if ((m_flags & CommandFlags.SuppressDirty)!=0)
        return false;
      // Example: with ids 1000 to 1049, id 1020 sets Changed and id 2000 sets Pending.
      if (IsIdInRange(id)) {
        m_flags|=CommandFlags.Changed;
        }
      else {
        m_flags|=CommandFlags.Pending;
        }
      return true;
      }
    internal CultureInfo Culture { 
      get { return m_culture; }
      }
    #endregion
    #region ICommandCollection Members
    ICommand ICommandCollection.this[int commandId] {
      get { return this[commandId]; }
      }
    ICommandPaint ICommandCollection.Painter { 
      get { return m_painter; }
      set { m_painter=value; }
      }
    bool ICommandCollection.DelayedInit(bool force)
      {
      // The strip is loaded at most once; without force, it loads only in client mode, and true is
      // returned only when it was loaded by this call.
      if (m_bitmap!=null)
        return false;
      if (m_isClient || force) {
        InitBitmap();
        return true;
        }
      return false;
      }
    void ICommandCollection.Init(ResourceSet resourceSet,int imageWidth,int minId,int maxId,int reservedStart)
      {
      ResourceSet saveResource=cmdResources.GetResourceSet();
      cmdResources.SetResourceSet(resourceSet);
      object obj=cmdResources.GetResourceSet().GetObject("Commands");
      string strCommands=obj as string;
      // The "Commands" resource may be stored either as a base64 string or as a raw byte array.
      byte[] bytes=(strCommands!=null)?
        Convert.FromBase64String(strCommands) : 
        (byte[])obj;
      cmdResources.SetStream(new MemoryStream(bytes,false));
      cmdResources.SetReader(new BinaryReader(cmdResources.GetStream()));

      // A later Init with minId -1 only refreshes the text of commands that were already created,
      // looking up each one by its slot index formatted in m_culture (slot 3 reads key "3"), and
      // returns before reading the count.
      if (saveResource!=null && minId==-1) {
        for (int i=0;i<m_resourceCount;i++) {
          ICommand cmd=m_commands[i];
          if (cmd!=null) {
            cmd.Text=resourceSet.GetString(i.ToString(m_culture));
            }
          }
        return;
        }

      // The first Int32 of the stream is the number of resource commands.
      m_resourceCount=cmdResources.GetReader().ReadInt32();
      // m_count is taken from the resource only on the first Init, so commands added earlier stay
      // counted.
      if (m_count==0) {
        m_count=m_resourceCount;
        }
      m_minId=minId;
      // A maxId of -1 means the id range ends at the last resource command.
      m_maxId=(maxId==-1)? m_minId+m_resourceCount-1 : maxId;
      m_reservedItems=reservedStart;
      // The reserved top is set only once, so reservations made before a repeated Init are kept.
      if (m_reservedItemsMax==0) {
        m_reservedItemsMax=reservedStart;
        }
      if (m_commands==null) {
        m_commands=new Command[m_count];
        }
      m_imgLen=imageWidth;
      // Commands that were already created and fall in the id range are re-read from the new
      // reader; empty slots stay empty until GetOrCreateCommand fills them.
      for (int i=0;i<m_resourceCount;i++) {
        Command cmd=m_commands[i];
        if (cmd==null || !IsIdInRange(cmd.ID))
          continue;

        cmd.Init(ref cmdResources,cmd.Index,m_minId,0);
        }
      InitBitmap();
      }
    int ICommandCollection.Merge(ResourceSet resourceSet,int itemCount)
      {
      ((ICommandCollection)this).DelayedInit(true);
      // The current resource set, stream and reader are saved so that the merged resource can be
      // read and the state restored afterwards.
      ResourceSet saveSet=cmdResources.GetResourceSet();
      MemoryStream saveStream=cmdResources.GetStream();
      BinaryReader saveReader=cmdResources.GetReader();
      
      cmdResources.SetResourceSet(resourceSet);
      object obj=cmdResources.GetResourceSet().GetObject("Commands");
      string strCommands=obj as string;
      byte[] bytes=(strCommands!=null)?
        Convert.FromBase64String(strCommands) : 
        (byte[])obj;
      cmdResources.SetStream(new MemoryStream(bytes,false));
      cmdResources.SetReader(new BinaryReader(cmdResources.GetStream()));
      
      Image image=GetImage("Image");
      // The merged resource's pictures go to the end of the strip; firstItem is their first
      // picture index, passed on to the new commands.
      int firstItem=AppendImage(image);
      image.Dispose();
      // Example: with m_reservedItemsMax 5000 and itemCount 3, firstCmd is 5000 and the reserved
      // top becomes 5003.
      int firstCmd=((ICommandCollection)this).ReserveCommands(itemCount);
      // The array is grown before the loop because each pass writes at m_count++.
      SetCommandCount(m_count+itemCount);
       
      for (int i=0;i < itemCount;i++) {
        Command cc=new Command(this,ref cmdResources,m_count,i,firstCmd,firstItem);
        m_commands[m_count++]=cc;
        }

      // The temporary reader and stream are closed, and the previous ones are put back, so later
      // lazy creation reads the original resource again.
      cmdResources.GetStream().Close();
      cmdResources.GetReader().Close();
      cmdResources.SetResourceSet(saveSet);
      cmdResources.SetStream(saveStream);
      cmdResources.SetReader(saveReader);

      return firstCmd;
      }
    void ICommandCollection.Remove(int commandId)
      {
      int index=GetCommandIndex(commandId);
      if (index==-1)
        return;
      // The slot is cleared; count and reserved top shrink by one only when it was the last slot,
      // and other cleared slots remain as null holes.
      m_commands[index]=null;
      if (index == m_count-1) {
        m_count--;
        m_reservedItemsMax--;
        }
      }
    int ICommandCollection.GetCommandIndexFromID(int id)
      {
      return GetCommandIndex(id);
      }
    private int GetCommandIndex(int cmdId)
      {
      // Fast path for resource commands: with m_minId 1000, id 1007 gives slot 7 if 7 is below
      // m_resourceCount; any other id, including ids below m_minId, is searched among appended
      // slots, with -1 when none matches.
      if (cmdId >= m_minId) {
        int index=cmdId-m_minId;
        if (index < m_resourceCount)
          return index;
        }
      for (int n=m_resourceCount;n < m_count;n++) {
        Command cc=m_commands[n];
        if (cc!=null && cc.ID==cmdId) {
          return n;
          }
        }
      return -1;
      }
    ICommand ICommandCollection.GetCommandFromIndex(int index)
      {
      return GetOrCreateCommand(index);
      }
    internal Command GetOrCreateCommand(int index)
      {
      // A missing slot is filled by reading the command from cmdResources with the index used as
      // both slot and resource item; the index must lie within the array.
      Command cc=m_commands[index];
      if (cc==null) {
        cc=new Command(this,ref cmdResources,index,index,m_minId,0);
        m_commands[index]=cc;
        }
      return cc;
      }

    int ICommandCollection.ProcessPush(object owner,int itemIndex,ICommand command,out int subItemIndex)
      {
      return PushCommandCore(owner,itemIndex,command,out subItemIndex);
      }
    internal int PushCommandCore(object sender,int itemIndex,ICommand command,out int subItemIndex)
      {
      int commandId=command.ID;
      bool changed=false;
      int uncheckedIndex=-1;
      int uncheckedId=-1;
      int result;
      subItemIndex=0;
      // For a virtual list, the selection is stored as the negated item index, and that negative
      // value is returned as the result.
      if ((command.Style & CommandStyles.VirtualList)!=0) {
        command.SubCommands.SelectedIndex=-itemIndex;
        changed=true;
        result=-itemIndex;
        }
      else {
        result=commandId;
        if ((command.Style & (CommandStyles.TwoState | CommandStyles.Group))!=0) {
          bool isGroup=(command.Style & CommandStyles.Group)!=0;
          // Ensures the parent command exists before any check states change.
          if (command.ParentIndex > 0) {
            GetOrCreateCommand(command.ParentIndex);
            }
          // A checked two-state command that is not in a group is simply unchecked, and the result
          // stays its own id.
          if ((command.State & CommandStates.Checked)!=0 && !isGroup) {
            command.State&=~CommandStates.Checked;
            changed=true;
            }
          else {
            if (isGroup) {
              // Walks backward from itemIndex to the group head, unchecking any checked member;
              // subItemIndex becomes the distance to the head.
              for (int i=itemIndex;i >= 0;i--) {
                Command cc=GetOrCreateCommand(i);
                if ((cc.State & CommandStates.Checked)!=0) {
                  cc.State&=~CommandStates.Checked;
                  uncheckedIndex=i;
                  uncheckedId=cc.ID;
                  }
                if ((cc.Style & CommandStyles.GroupHead)==CommandStyles.GroupHead) {
                  subItemIndex=itemIndex-i;
                  break;
                  }
                }
              // If nothing was checked before this item, scan forward until the next group head or
              // a non-group command, and uncheck the first checked member found.
              if (uncheckedIndex==-1) {
                for (int i=itemIndex+1;i < m_count;i++) {
                  Command cc=GetOrCreateCommand(i);
                  if ((cc.Style & CommandStyles.GroupHead)==CommandStyles.GroupHead || (cc.Style & CommandStyles.Group)==0)
                    break;
                  if ((cc.State & CommandStates.Checked)!=0) {
                    cc.State&=~CommandStates.Checked;
                    uncheckedIndex=i;
                    uncheckedId=cc.ID;
                    break;
                    }
                  }
                }
              }
            command.State|=CommandStates.Checked;
            // The result is the id of the group head: with the head at slot 10 and the pushed
            // command at slot 13, subItemIndex is 3 and the id in slot 10 is returned; for an
            // ungrouped two-state command, subItemIndex is 0, so its own id is returned.
            result=m_commands[command.Index-subItemIndex].ID;
            changed=true;
            }
          }
        }
      // CommandChange is raised only in client mode and only when a state changed, carrying any
      // member that was unchecked.
      if (changed && m_isClient && CommandChange!=null) {
        OnCommandChange(sender,command.Index,commandId,uncheckedIndex,uncheckedId,false);
        }
      return result;
      }
    bool ICommandCollection.PushCommand(object sender,int itemIndex,ICommand cmd,bool fireEvent,ICommandContext ctx)
      {
      // A return of true means the caller still has to show a menu or control for the command;
      // false means nothing is left to do.
      if (cmd==null) {
        return false;
        }
      int subItemIndex;
      int commandId=PushCommandCore(sender,itemIndex,cmd,out subItemIndex);
      // A plain command raises CommandEvent with the id from PushCommandCore and the group offset
      // as the item index.
      if (!cmd.HasMenuSubItems && string.IsNullOrEmpty(cmd.ControlTypeName)) {
        FireCommandEvent(sender,commandId,subItemIndex,ctx);
        return false;
        }
      // For a menu command with fireEvent set, the event carries the command's own id, and the
      // push result goes in the item index slot.
      if (fireEvent && cmd.HasMenuSubItems) {
        FireCommandEvent(sender,cmd.ID,commandId,ctx);
        return false;
        }
      return true;
      }
    void ICommandCollection.PushCommand(object owner,int itemIndex,ICommand cmd,Point location,Rectangle excludeRect,CommandEventHandler onCmdEvent,CommandMenuFlags cmFlags,EventHandler onDropDown,EventHandler onCloseUp)
      {
      if (cmd==null) {
        return;
        }
      // Commands with a control type open their UI at once, without any check state processing.
      if (!string.IsNullOrEmpty(cmd.ControlTypeName)) {
        m_cmdUI.ShowMenu(owner,location,this,cmd,onCmdEvent,cmFlags,CommandEvent,null,onDropDown,onCloseUp,null);
        return;
        }
      if (!((ICommandCollection)this).PushCommand(owner,itemIndex,cmd,false,null)) {
        return;
        }
      if (cmd.HasMenuSubItems) {
        m_cmdUI.ShowMenu(owner,location,this,cmd,onCmdEvent,cmFlags,CommandEvent,null,onDropDown,onCloseUp,null);
        }
      } 
    void ICommandCollection.ShowCommandMenu(ICommand cmd,int itemIndex,object owner,Point location,CommandEventHandler onCmdEvent,CommandMenuFlags flags,ICommandContext context,EventHandler onDropDown,EventHandler onCloseUp,string menuStripName)
      {
      if (cmd==null) {
        // A null command is resolved from itemIndex, creating it if needed.
        cmd=GetOrCreateCommand(itemIndex);
        }
      m_cmdUI.ShowMenu(owner,location,this,cmd,onCmdEvent,flags,CommandEvent,context,onDropDown,onCloseUp,menuStripName);
      }
    int ICommandCollection.ReserveCommands(int count)
      {
      int item=m_reservedItemsMax;
      m_reservedItemsMax+=count;
      return item;
      }
    void ICommandCollection.ResetReserved()
      {
      m_reservedItemsMax=m_reservedItems;
      }
    bool ICommandCollection.IgnoreDirty
      {
      get {
        return ((m_flags & CommandFlags.SuppressDirty)!=0);
        }
      set { 
        if (value) {
          m_flags|=CommandFlags.SuppressDirty;
          }
        else {
          m_flags&=~CommandFlags.SuppressDirty;
          }
        }
      }
    void ICommandCollection.OnCommandEvent(CommandsEventArgs e)
      {
      FireCommandEvent(e);
      }
    internal void FireCommandEvent(CommandsEventArgs e)
      {
      if (CommandEvent!=null) {
        CommandEvent(this,e);
        }
      }
    private void FireCommandEvent(object sender,int commandId,int itemIndex,ICommandContext ctx)
      {
      if (CommandEvent==null)
        return;

      CommandsEventArgs cea=new CommandsEventArgs(commandId,itemIndex);
      cea.context=ctx;
      // Handlers get this collection as the sender when the caller supplies none.
      if (sender==null) {
        sender=this;
        }
      CommandEvent(sender,cea);
      }
    void ICommandCollection.OnCommandChange(object sender,int commandId,int cmdIndex,int oldState,int newState,bool repaintRequired)
      {
      OnCommandChange(sender,commandId,cmdIndex,oldState,newState,repaintRequired);
      }
    private void OnCommandChange(object sender,int commandId,int cmdIndex,int oldState,int newState,bool repaintRequired)
      {
      if (CommandChange!=null) {
        // The original sender travels inside the event args, while the event sender is always this
        // collection.
        CommandChange(this,new CommandsEventArgs(sender,commandId,cmdIndex,oldState,newState) { repaintRequired=repaintRequired });
        }
      }
    void ICommandCollection.OnDrawItem(System.Drawing.Graphics g,System.Drawing.Font font,int itemIndex,int textOffset,int x,int y,int width,int height,DrawItemCmdState state,int commandId)
      {
      if (DrawItem!=null) {
        DrawItem(this,new DrawItemCmdEventArgs(g,font,new Rectangle(x,y,width,height),itemIndex,state,textOffset,commandId));
        }
      }
    void ICommandCollection.OnMeasureItem(MeasureItemCmdEventArgs e)
      {
      // Items default to an 18 by 18 logical square converted to screen units; handlers may
      // override either size afterwards.
      e.ItemWidth=e.ItemHeight=GraphicsEx.LogicalToScreen(18);
      if (MeasureItem!=null) {
        MeasureItem(this,e);
        }
      }
    void ICommandCollection.OnRederItem(RenderItemCmdEventArgs e)
      {
      if (RenderItem!=null) {
        RenderItem(this,e);
        }
      }
    Image ICommandCollection.LoadImage(string key)
      {
      return GetImage(key);
      }
    bool ICommandCollection.Interactive
      {
      get { return ((m_flags & CommandFlags.Interactive)!=0); }
      set { 
        if (value) {
          m_flags|=CommandFlags.Interactive;
          }
        else {
          m_flags&=~CommandFlags.Interactive;
          }
        }
      }
    int ICommandCollection.GetGroupHead(ICommand command,out int subItemIndex)
      {
      Command cc;
      subItemIndex=0;
      // If the command's id is not found, o is -1, the loop is skipped and -1 is returned.
      int o=GetCommandIndex(command.ID);
      int n=o;
      while (n >= 0)
        {
        cc=GetOrCreateCommand(n);
        // The nearest group head at or before the command wins; subItemIndex is the command's
        // distance from it.
        if ((cc.Style & CommandStyles.GroupHead)==CommandStyles.GroupHead) {
          subItemIndex=o-n;
          return cc.ID;
          }
        n-=1;
        }
      return -1;
      }
    event CommandEventHandler ICommandCollection.CommandEvent {
      add { CommandEvent+=value; }
      remove { CommandEvent-=value; }
      }
    event CommandEventHandler ICommandCollection.CommandChange {
      add { CommandChange+=value; }
      remove { CommandChange-=value; }
      }
    event DrawItemCmdEventHandler ICommandCollection.DrawItem {
      add { DrawItem+=value; }
      remove { DrawItem-=value; }
      }
    event MeasureItemCmdEventHandler ICommandCollection.MeasureItem {
      add { MeasureItem+=value; }
      remove { MeasureItem-=value; }
      }
    event RenderItemCmdEventHandler ICommandCollection.RenderItem {
      add { RenderItem+=value; }
      remove { RenderItem-=value; }
      }
      #endregion
      #region internal: Events
    private event CommandEventHandler CommandEvent;
    private event CommandEventHandler CommandChange;
    private event DrawItemCmdEventHandler DrawItem;
    private event MeasureItemCmdEventHandler MeasureItem;
    private event RenderItemCmdEventHandler RenderItem;
    #endregion
    #region internal: UI handling
    [HiddenAPI]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static ICommandUI CmdUI { 
      get { 
        return m_cmdUI; 
        }
      set
        {
        // The setter reads IsClient from the new value at once, so it expects a non-null UI, which
        // it also shares with PaintXP.
        m_cmdUI=value;
        m_isClient=m_cmdUI.IsClient;
        PaintXP.m_cmdUI=value;
        }
      }
      #endregion
      #region internal: Drawing and global fonts
    /// <summary>
    /// Sets or returns the font to use by the global fonts.
    /// </summary>
    
    public System.Drawing.Font Font { 
      get { return m_painter.Font; }
      set { m_painter.Font=value; }
      }
      #endregion
    #region public Members
    /// <summary>
    /// Gets the <see cref="Command"/> object with the specified id.
    /// </summary>

    public Command this[int commandId] {
      get {
        int index=GetCommandIndex(commandId);
        // An unknown id yields null; a known resource id creates its command on demand.
        if (index!=-1) { 
          return GetOrCreateCommand(index);
          }
        return null;
        }
      }
    /// <summary>
    /// Replaces an image in the Picture.
    /// </summary>
    /// <param name="index">The index of the image to replace.</param>
    /// <param name="image">A 32-bit image.</param>
    public void ReplaceImage(int index,Image image)
      {
      ((ICommandCollection)this).DelayedInit(true);
      // ImageLoaded is set so Save includes the picture, unless dirty tracking is suppressed.
      if ((m_flags & CommandFlags.SuppressDirty)==0) {
        m_flags|=CommandFlags.ImageLoaded;
        }
      Graphics g=Graphics.FromImage(m_bitmap);
      // The picture is drawn at x = m_imgLen * index; with a width of 16, index 4 lands at x 64,
      // using the strip height.
      g.DrawImageUnscaled(image,m_imgLen * index,0,image.Width,m_bitmap.Height);
      g.Dispose();
      }
    /// <summary>
    /// Appends an image to the <see cref="Image">Picture</see> and returns the index of the first item.
    /// </summary>
    /// <param name="image">A 32-bit image.</param>
    /// <returns>The index of the first image appended.</returns>

    public int AppendImage(Image image)
      {
      ((ICommandCollection)this).DelayedInit(true);
      if ((m_flags & CommandFlags.SuppressDirty)==0) {
        m_flags|=CommandFlags.ImageLoaded;
        }
      int oldWidth=m_bitmap.Width;
      int height=m_bitmap.Height;
      int imageWidth=image.Width;
      // A wider bitmap is built holding the old strip followed by the new image; the old bitmap is
      // disposed and the painter is given the new one.
      Bitmap newBitmap=new Bitmap(oldWidth+imageWidth,height);
      Graphics g=Graphics.FromImage(newBitmap);
      g.DrawImageUnscaled(m_bitmap,0,0,oldWidth,height);
      g.DrawImageUnscaled(image,oldWidth,0,imageWidth,height);
      g.Dispose();
      m_bitmap.Dispose();
      m_bitmap=newBitmap;
      m_painter.SetImage(m_bitmap,m_imgLen,m_bitmapHeight);
      // Example: an old width of 320 with 16-pixel pictures returns 20, the index of the first
      // appended picture.
      return oldWidth / m_imgLen;
      }
    /// <summary>
    /// Return commands that have changed since the last time the resource was saved.
    /// </summary>
    /// <returns>An array of commands.</returns>
    public Command[] GetDirtyCommands()
      {
      // Returns null rather than an empty array when tracking is suppressed or no Changed or
      // Pending flag is set.
      if ((m_flags & CommandFlags.SuppressDirty)!=0) {
        return null;
        }
      if ((m_flags & (CommandFlags.Changed | CommandFlags.Pending))==0) {
        return null;
        }
      List<Command> cmdList=new List<Command>();
      for (int n=0;n < m_count;n++) {
        Command cc=m_commands[n];
        if (cc==null)
          continue;
        if ((cc.State & CommandStates.Dirty)!=0) {
          cmdList.Add(cc);
          }
        }
      return cmdList.ToArray();
      }
    /// <summary>
    /// Retrieves the image that holds the pictures of the commands.
    /// </summary>

    public Image Image { 
      get { return m_bitmap; }
      }

    /// <summary>
    /// Appends a range of commands.
    /// </summary>

    public void AddRange(Command[] items)
      {
      // The array is pre-sized to hold all items, so Add does not need to grow it during the loop.
      SetCommandCount(m_count+items.Length);
      Command[] a=items;
      for (int n=0;n < a.Length;n+=1) {
        Command v=a[n];
          Add(v);
        }
      }
    /// <summary>
    /// Appends a <see cref="Command"/> to the collection.
    /// </summary>

    public void Add(Command command)
      {
      if (m_commands==null) {
        // Grows the array by 10 slots whenever it is missing or full.
        SetCommandCount(m_count+10);
        }
      else if (m_count==m_commands.Length) {
        SetCommandCount(m_count+10);
        }
      m_commands[m_count]=command;
      // The command is told its owner and slot index before the count advances.
      command.m_Attach(this,m_count);
      m_count+=1;
      }
    /// <summary>
    /// Copies the elements of the <see cref="CommandCollection" /> to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="items">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="CommandCollection"/>. The <see cref="Array"/> must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in <var>items</var> at which copying begins.</param>
    public void CopyTo(Command[] items,int index)
      {
      // Copies all m_count slots, including null holes left by Remove or by commands not yet
      // created.
      Array.Copy(m_commands,0,items,index,m_count);
      }
    
    public int Count { 
      get { return m_count; }
      }
    #endregion
      #region IEnumerable Members

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
      return new CommandCollectionEnumerator(this);
      }
      #endregion
      #region ICollection Members
    void ICollection.CopyTo(Array array,int index)
      {
      Array.Copy(m_commands,0,array,index,m_count);
      }
    bool ICollection.IsSynchronized
      {
      get { return m_commands.IsSynchronized; }
      }
    object ICollection.SyncRoot
      {
      get { return m_commands.SyncRoot; }
      }
      #endregion
      #region ICollection<Command> Members
    bool ICollection<Command>.Contains(Command item)
      {
      // Membership is decided by id lookup, not by reference, so a different object with a known
      // id counts as contained.
      return ((ICommandCollection)this).GetCommandIndexFromID(item.ID) >= 0;
      }
    void ICollection<Command>.CopyTo(Command[] array,int arrayIndex)
      {
      Array.Copy(m_commands,0,array,arrayIndex,m_count);
      }
    bool ICollection<Command>.IsReadOnly
      {
      get { return false; }
      }
    bool ICollection<Command>.Remove(Command item)
      {
      // Removal by object is not supported; ids are removed through ICommandCollection.Remove.
      throw new NotSupportedException();
      }
      #endregion
      #region IEnumerable<Command> Members

    IEnumerator<Command> IEnumerable<Command>.GetEnumerator()
      {
      return new CommandCollectionEnumerator(this);
      }
      #endregion

    void ICollection<Command>.Clear()
      {
      throw new NotSupportedException();
      }
    /// <summary>
    /// Bit flags combined in m_flags; Changed and Pending drive Save, and SuppressDirty blocks
    /// dirty marking.
    /// </summary>
    [Flags]
    internal enum CommandFlags: int
      {
      None=0,
      Changed=0x1,
      ImageLoaded=0x2,
      Pending=0x4,
      SuppressDirty=0x10,
      Interactive=0x20,
      /// <summary>
      /// An alias with the same bit value as Interactive, so testing either one gives the same
      /// result.
      /// </summary>
      InteractiveAlias=Interactive
      }
    }
}
