/*
 * Backs a rule edit dialog with a new Rule_ViewModel and its Rule. The constructor presets the
 * rule to Allowed, the default category and the default source. Validation checks the pattern
 * through the rule's IsPatternValid.
 */
using System;

using ZenleNix.Core.XmlHelper;
using ZenleNix.Core;
using ZenleNix.ControlCenter.Logic;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.Client;

namespace ZenleNix.ControlCenter
{
    public class Rule_EditViewModel : InputValidation, ICloneable
    {
        // Asscociated rule, using new viewmodel

        public Rule Rule { get { return RuleVM.Rule; } }
        /// <summary>
        /// The field initializer runs before the constructor body, so Rule is already non-null when
        /// the constructor sets its defaults.
        /// </summary>
        public Rule_ViewModel RuleVM = new Rule_ViewModel();

        public Rule_EditViewModel()
        {
            this.Rule.Action = RuleAction.Allowed;
            this.Rule.Category = Globals.DefaultCategory;
            this.Rule.Source = Client.Globals.DefaultSource;
        }



        // Property Input Validation

        public bool CheckProperties()
        {
            return CheckProperty("Pattern");
        }
        /// <summary>
        /// For "Pattern", the result is the rule's IsPatternValid. Any other key passes with an
        /// empty message. The outcome is also handed to the base class.
        /// </summary>
        protected bool CheckProperty(string propertyKey)
        {
            bool ok = true;
            string msg = "";

            switch (propertyKey)
            {
                case "Pattern":
                    ok = RuleVM.Rule.IsPatternValid;
                    msg = Properties.Resources.RuleDialog_Validate_EmptyPattern;
                    break;
            }
            CheckProperty(propertyKey, ok, msg);
            return ok;
        }







        // Clone
        public object Clone()
        {
            // RuleVM is replaced through its own Clone, so the copy's Rule and process list are
            // separate from the original's.
            Rule_EditViewModel RuleNew = (Rule_EditViewModel)MemberwiseClone();
            RuleNew.RuleVM = (Rule_ViewModel)this.RuleVM.Clone();
            return RuleNew;
        }

    }
}
