/*
 * Models a user XML element with a name, an encoded password and permission children, and reports
 * validation messages through IDataErrorInfo. The password is decoded once in the constructor and
 * re-encoded into the XML on every set. Name checks compare against the siblings given to the
 * constructor and set IsDoubleName on every user that shares a name. IsValid reads that flag, so
 * it reflects duplicates only after the indexer has been queried for "Name".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Annotations;
using TorviVan.Impl;
using TorviVan.Tools;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Securitys
{
	public class User : ModelBase, System.ComponentModel.IDataErrorInfo
	{
		private string _password;
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
				// The encoded value is written straight into the existing password attribute,
				// which must be present.
				_node.Attribute("password").Value = TrialInfoReader.EncodeString(value);
			}
		}

		private bool _isSecurityEnabled;
		public bool IsSecurityEnabled
		{
			get { return _isSecurityEnabled; }
			set
			{
				_isSecurityEnabled = value;
				OnPropertyChanged("IsSecurityEnabled");
				// Password is raised as well because its message depends on whether security is
				// enabled.
				OnPropertyChanged("Password");
			}
		}

		public IEnumerable<Permission> Permissions => Children.OfType<Permission>();

		public User(XElement userNode, IEnumerable<ModelBase> siblings, bool isEnabled) : base(null)
		{
			_node = userNode;
			_password = TrialInfoReader.DecodeString(_node.Attribute("password").Value);
			Name = _node.Attribute("name").Value;
			// The siblings sequence should include this user, so the duplicate check can flag it
			// too.
			_siblings = siblings;
			_isSecurityEnabled = isEnabled;

			var permissions = _node.Elements("permission").Select(t => new Permission(t));
			Add(permissions);
		}

		public XElement CreatePermissionNode(string displayId, string subregionId)
		{
			// A null subregion is stored as an empty attribute; displayId must not be null,
			// because XAttribute rejects a null value.
			if (subregionId == null)
				subregionId = string.Empty;
			return new XElement(new XElement("permission",
				new XAttribute("displayId", displayId),
				new XAttribute("subregionId", subregionId)
				));
		}

		public Permission AddNewPermission(string displayId, string subregionId)
		{
			var node = CreatePermissionNode(displayId, subregionId);
			var permission = new Permission(node);
			Add(permission);
			_node.Add(node);
			OnPropertyChanged("Permissions");
			return permission;
		}

		public void RemovePermission(Permission permission)
		{
			Remove(permission);
			OnPropertyChanged("Permissions");
		}

		public string this[string columnName]
		{
			get
			{
				// Later checks overwrite earlier ones: for an empty name the "must not be empty"
				// text replaces the character message, and a duplicate replaces both.
				string result = null;
				if (columnName == "Name")
				{
					if (!IsNameValid)
						result = "Name and password must contain only numbers and english letters, e.g. \"123ABC\"";
					if (string.IsNullOrWhiteSpace(Name))
						result = "This field must not be empty";
					// With sibling names "a", "a", "b", the "a" group has a count of 2 and both of
					// its users are flagged, while "b" has its flag cleared. Validating one user's
					// Name therefore updates the flags of all its siblings.
					var groups = _siblings.GroupBy(t => t.Name)
						.Select(g => new {Count = g.Count(), Items = g.ToList()});
					foreach (var g in groups)
					{
						if (g.Count > 1)
						{
							if (g.Items.Contains(this))
								result = "Name must be unique and not empty";
							foreach (var t in g.Items)
							{
								t.IsDoubleName = true;
								t.UpdateNameLayout();
							}
						}
						else
						{
							foreach (var t in g.Items)
							{
								if (t.IsDoubleName)
								{
									t.IsDoubleName = false;
									t.UpdateNameLayout();
								}
							}
						}
					}
				}

				if (columnName == "Password")
				{
					// Passwords are checked only when security is enabled; the character message
					// takes precedence over the empty message.
					if(IsSecurityEnabled && string.IsNullOrWhiteSpace(Password))
						result = "This field must not be empty";
					if (IsSecurityEnabled && !IsPasswordValid)
						result = "Name and password must contain only numbers and english letters, e.g. \"123ABC\"";
				}

				return result;
			}
		}

		private string _error;
		public string Error { get => _error; set => _error = value; }

		private bool IsNameValid
		{
			get { return ValidationMethods.CharacterNumberValidation(Name); }
		}

		private bool IsPasswordValid
		{
			get { return ValidationMethods.CharacterNumberValidation(Password); }
		}

		public override bool IsValid
		{
			get
			{
				if (!IsNameValid)
					return false;
				if (string.IsNullOrWhiteSpace(Name))
					return false;
				if(IsDoubleName)
					return false;
				if (IsSecurityEnabled)
				{
					if (!IsPasswordValid)
						return false;
					if (string.IsNullOrWhiteSpace(Password))
						return false;
				}

				return true;
			}
		}

		public override bool IsAllChildrenValid
		{
			get
			{
				// Permissions do not affect validity; only the user's own fields are checked.
				return IsValid;
			}
		}
	}
}
