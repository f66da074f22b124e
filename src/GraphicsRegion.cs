namespace SysaVo.WinForms.Internal {
  public abstract class GraphicsRegion {
    /// <summary>
    /// Empty body, so disposing does nothing unless a derived class overrides this.
    /// </summary>
    public virtual void Dispose() {
    }

    protected GraphicsRegion() {
    }
  }
}
