/*
 * Bindable wrapper around one ValidActions value, raising PropertyChanged on every setter. A
 * lazily built static table records, for each enum member, whether it carries
 * TextParameterAttribute. The constructor uses that table to set RequiresExtraInput. The Tile
 * overload additionally marks the entry selected when it matches the tile's action and copies the
 * tile's data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace MegaTile2.Models
{
    public class ValidActionData : INotifyPropertyChanged
    {
        public ValidActionData(ValidActions action)
        {
            Action = action;

            // An action missing from the table leaves RequiresExtraInput false.
            if (TypeMetaData.Any(a => a.Key == action))
                RequiresExtraInput = TypeMetaData.First(a => a.Key == action).Value;

            IsSelected = false;
        }

        public ValidActionData(ValidActions action, Tile model)
            : this(action)
        {
            IsSelected = action == model.Action;
            ExtraData = model.Data;
        }

        private ValidActions _action;
        public ValidActions Action
        {
            get { return _action; }
            set
            {
                _action = value;
                NotifyPropertyChanged("Action");
            }
        }

        private bool _requiresExtraInput;
        public bool RequiresExtraInput
        {
            get { return _requiresExtraInput; }
            set
            {
                _requiresExtraInput = value;
                NotifyPropertyChanged("RequiresExtraInput");
            }
        }
        private string _extraData;
        public string ExtraData
        {
            get { return _extraData; }
            set
            {
                _extraData = value;
                NotifyPropertyChanged("ExtraData");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Built on first use and shared by all instances; there is no locking around the first
        /// build.
        /// </summary>
        private static Dictionary<ValidActions, bool> _typeMetaData;

        private static Dictionary<ValidActions, bool> TypeMetaData
        {
            get
            {
                if (_typeMetaData == null)
                {
                    _typeMetaData = GetListItems<ValidActions>();
                }
                return _typeMetaData;
            }
        }

        public static Dictionary<T, bool> GetListItems<T>()
        {
            var enumTypeToBool = new Dictionary<T, bool>();
            // The public static fields of an enum type are its named members. Each is mapped to
            // whether it has a TextParameterAttribute of exactly that type. Two names sharing one
            // value make Add throw ArgumentException.
            foreach (var fi in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField))
            {
                var item = (T)fi.GetValue(null);
                enumTypeToBool.Add(item, fi.GetCustomAttributes(true).Any(a => a.GetType() == typeof(TextParameterAttribute)));
            }
            return enumTypeToBool;
        }
    }
}
