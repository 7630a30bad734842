/*
 * Common base for the component designers. Subclasses build their verb list in GetVerbs, which
 * Verbs calls once and caches. Initialize subscribes to the host's component-removed and
 * component-changed events, and Dispose unsubscribes. Both events go to virtual handlers that do
 * nothing here, so a subclass overrides only the ones it needs. RemoveObj deletes helper
 * components that are not marked design-time visible.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace System.Data.CData.DrabeDex
{
  public abstract class GMOMakeShopBaseDesigner : ComponentDesigner
  {
    DesignerVerbCollection verbs = null;
    IComponentChangeService changeService = null;

    protected abstract DesignerVerbCollection GetVerbs();

    public override DesignerVerbCollection Verbs
    {
      get
      {
        if (verbs == null) {
          verbs = GetVerbs();
        }
        return verbs;
      }
    }

    public override void Initialize(IComponent component)
    {
      base.Initialize(component);

      // リスナー
      changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
      if (changeService != null) {
        changeService.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);
        changeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
      }
    }

    /// <summary>
    /// Detaches the same handlers that Initialize attached, then clears the field so a repeated
    /// call does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        if (changeService != null) {
          changeService.ComponentRemoved -= new ComponentEventHandler(OnComponentRemoved);
          changeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
          changeService = null;
        }
      }
    }
    
    protected void RemoveObj(IComponent obj)
    {
      // Only components whose attributes lack DesignTimeVisible(true) are removed from this
      // component's container, so visible components stay.
      if (!TypeDescriptor.GetAttributes(obj).Contains(DesignTimeVisibleAttribute.Yes)) {
        this.Component.Site.Container.Remove(obj);
      }
    }

    protected virtual void OnComponentRemoved(Object source, ComponentEventArgs e)
    {
      // Do Nothing
    }

    protected virtual void OnComponentChanged(Object source, ComponentChangedEventArgs e)
    {
      // Do Nothing
    }
  }

}
