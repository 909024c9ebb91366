/*
 * Presents assembly descriptions as a bindable list whose columns come from a chosen element type.
 * AsmInfo wraps an AssemblyName plus error and registration flags and turns them into display
 * strings. TableBase wraps a whole object array as an IList and ITypedList that cannot grow or
 * shrink, and reports columns from GetTableType. tblAsmInfo narrows the elements to AsmInfo, so a
 * consumer sees AsmInfo's properties as columns. Data is supplied all at once through List or
 * SetList, after which only in-place element replacement works.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Maintenance
{
    [Serializable]
    public class AsmInfo
    {
        /// <summary>
        /// asm must be set before Name, FullName or Version is read, since those getters
        /// dereference it (and Version also dereferences asm.Version) without a null check.
        /// </summary>
        public AssemblyName        asm        ;
        public bool                _error     ;
        public int                 _reg       ;

        public string Name    { get { return asm.Name                ; }}
        public string FullName{ get { return asm.FullName            ; }}
        public string Version { get { return asm.Version.ToString() ; }}
        public string Error
        {
            get{ return(_error ? "NG" : ""); }
        }
        public string Reg
        {
            get{
                // 1 shows "OK" and -1 shows "NG"; 0 and every other value, such as 2, fall through
                // to an empty string.
                switch( _reg )
                {
                    case  1 : return "OK";
                    case -1 : return "NG";
                    case  0 : return "";
                    default : return "";
                }
            }
        }
    }

    //####################################################################
    //####################################################################

    public class TableBase : System.ComponentModel.Component, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable, System.ComponentModel.ITypedList
    {
        private       System.ComponentModel.Container components    ;
        /// <summary>
        /// Only the parameterless constructor sets this, so an instance built with a container
        /// reports a null list name from GetListName.
        /// </summary>
        private       string                          m_TypeName    ;
        protected     object[]                        m_List        ;
        /// <summary>
        /// Kept equal to m_List.Length by the List setter; indexer writes replace elements without
        /// changing it.
        /// </summary>
        protected     int                             m_count       ;

        public TableBase(System.ComponentModel.IContainer container)
        {
            container.Add( this );
            InitializeComponent();
        }

        public virtual string GetCommand()
        {
            return "" ;
        }

        public TableBase()
        {
            InitializeComponent();
            m_TypeName = this.GetType().Name ;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        //####################    IList          ##################################
        public object[] List
        {
            get{
                return m_List;
            }
            set{
                // Clearing both fields makes Count return 0 and CopyTo copy nothing for a null
                // array.
                if( value == null )
                {
                    m_List  = null ;
                    m_count = 0    ;
                    return ;
                }
                m_List  = value      ;
                m_count = value.Length;
            }
        }

        public void SetList( object[] value )
        {
            this.List = value;
        }

        /// <summary>
        /// Every IList member that would add, remove, search or clear throws, so the table's size
        /// changes only when a new array is assigned through List.
        /// </summary>
        int  System.Collections.IList.Add(object value)
        {  
            throw new System.NotSupportedException();
        }

        bool System.Collections.IList.Contains(object item)
        {
            throw new System.NotSupportedException();
        }

        int  System.Collections.IList.IndexOf(object value)
        {
            throw new System.NotSupportedException();
        }

        void System.Collections.IList.Clear()
        {  
            throw new System.NotSupportedException();
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            throw new System.NotSupportedException();
        }

        void System.Collections.IList.Remove(object obj)
        {            
            throw new System.NotSupportedException();
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        [Browsable(false)]
        public bool IsReadOnly
        {
            get
            {
                // Reported as writable because the indexer can replace elements, while IsFixedSize
                // is true because Add and Remove throw.
                return false ;
            }
        }

        [Browsable(false)]
        public bool IsFixedSize
        {
            get{
                return true;
            }
        }

        //#################### ICollection          ##################################
        void System.Collections.ICollection.CopyTo(Array array, int arrayIndex)
        {
            // Copies m_count elements starting at arrayIndex; for example, three items with
            // arrayIndex 2 land in array[2] through array[4], so the destination needs that room.
            for (int i = 0; i < m_count; i++)
            {
                array.SetValue( m_List[i], arrayIndex+i );
            }
        }

        public virtual int Count
        {
            get{
                return m_count;
            }
        }

        [Browsable(false)]
        public object SyncRoot
        {
            get{
                return this;
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get{    return false;     }
        }

        //#################### IEnumerable          ##################################
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new TableBaseEnum( this );
        }

        //####################    IList          ##################################

        object System.Collections.IList.this[int index]
        {
            get
            {
                // Relies on the array's own bounds check, and a null m_List throws
                // NullReferenceException here.
                return m_List[index] ;
            }
            set
            {
                m_List[index] = value;
            }
        }

        //#################### ITypedList          ##################################
        string System.ComponentModel.ITypedList.GetListName(System.ComponentModel.PropertyDescriptor[] listAccessors)
        {
            return m_TypeName ;
        }

        System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ITypedList.GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors)
        {
            // Columns are the public properties of GetTableType's result; public fields are not
            // included, so for AsmInfo the columns are Name, FullName, Version, Error and Reg but
            // not asm, _error or _reg.
            return System.ComponentModel.TypeDescriptor.GetProperties( GetTableType() );
        }

        //####################################################################
        public virtual Type GetTableType()
        {
            return this.GetType();
        }

    }


    //####################################################################
    //####################################################################

    public class tblAsmInfo : TableBase
    {
        public tblAsmInfo()
        {
        }

        public AsmInfo this[int index]
        {
            get
            {
                // Throws InvalidCastException if the stored element is not an AsmInfo; a null
                // element comes back as null.
                return (AsmInfo) m_List[index];
            }
            set
            {
                m_List[index] = value;
            }
        }
        
        /// <summary>
        /// Hides the base property; the getter's cast to AsmInfo[] succeeds only when the stored
        /// array's runtime type is AsmInfo[] or null, so a plain object[] passed to SetList makes
        /// this getter throw.
        /// </summary>
        public new AsmInfo[] List
        {
            get
            {
                return (AsmInfo[])base.List;
            }
            set
            {
                base.List = value;
            }
        }

        public override System.Type GetTableType()
        {
            // Makes binding consumers see AsmInfo's properties as columns instead of those of the
            // table class.
            return typeof(AsmInfo);
        }
    }
}
