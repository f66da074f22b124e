/*
 * Named values that push themselves into the markup objects registered for them. BindingCollection
 * hands out one Binding per name, and owners register targets through AddBinding. Each assignment
 * to Value is converted and applied to every registered target, in registration order. Targets
 * added after an assignment receive only later assignments.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SysaVo.WinForms.Internal.Vector
{
  public sealed class Binding
  {
    object value;
    string name;
    List<PendingBinding> bindings;

    public Binding()
    {
      bindings = new List<PendingBinding>();
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public object Value
    {
      get { return this.value; }
      set
      {
        this.value = value;

        // Targets are applied in turn, so a FormatException from one leaves the later targets
        // un-updated.
        foreach (PendingBinding pendingBinding in bindings)
          pendingBinding.ApplyValue(value);
      }
    }

    internal void AddBinding(IXamlObject owner, string name, ConverterReference converter, object param)
    {
      bindings.Add(new PendingBinding(owner, name, converter, param));
    }

    internal class PendingBinding
    {
      IXamlObject m_owner;
      string name;
      ConverterReference converter;
      object param;

      public PendingBinding(IXamlObject owner, string name, ConverterReference converter, object param)
      {
        m_owner = owner;
        this.name = name;
        this.converter = converter;
        this.param = param;
      }

      /// <summary>
      /// The optional converter runs first. If the owner rejects the property, its parent is
      /// offered it as a child value, and if neither accepts it a FormatException is raised.
      /// </summary>
      public void ApplyValue(object value)
      {
        bool parsedok;
        IXamlObject xobj;

        if (converter != null)
          value = converter.Convert(value, param);

        parsedok = m_owner.SetValue(name, value);

        if (!parsedok)
        {
          xobj = m_owner.Parent as IXamlObject;

          if (xobj != null)
            parsedok = xobj.HandleChildValue(m_owner, name, value);
        }

        if (!parsedok)
        {
          throw new FormatException();
        }
      }
    }
  }

  public sealed class BindingCollection : System.Collections.CollectionBase
  {
    public BindingCollection()
    {
    }

    public Binding this[string name]
    {
      get
      {
        // Linear search by name; the null returned on a miss is what lets Add create the binding.
        foreach (Binding binding in this.List)
        {
          if (binding.Name == name)
            return binding;
        }

        return null;
      }
    }

    public Binding this[int index]
    {
      get
      {
        return (Binding)List[index];
      }
    }

    public Binding Add(string name)
    {
      // Returning an existing binding keeps names unique, so all owners bound to one name share
      // one value.
      Binding binding = this[name];

      if (binding == null)
      {
        binding = new Binding();
        binding.Name = name;
        List.Add(binding);
      }

      return binding;
    }
  }
}
