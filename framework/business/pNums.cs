/*
 * Names integer codes in nested enums. Each enum is backed by int, so a value casts to and from
 * the int columns of the model types. For example, (int)pNums.BannerType.Home is 1, a bannerTypeId
 * that handler.ReturnBannerCarousel can be given.
 */
namespace framework_business
{
    public static class pNums
    {
        // Three families of names (form save, bubble save, populate) denote the same field types.
        public enum FieldType
        {
            /// <summary>
            /// Aliases share a number, so FieldType.Char == FieldType.TBOX is true and a switch
            /// cannot list two aliases as separate cases. When 3 is converted back, ToString may
            /// give any of its aliases.
            /// </summary>
            RelatedOrValueSurfaceField = 10,
            Char = 3, TBOX = 3, VariableBox = 3,
            Number = 4, INT = 4, VariableNumber = 4,
            Decimal = 5, DECIMAL = 5, VariableDecimalBox = 5,
            List = 6, EINT = 6, SystemDropdown = 6,
            Date = 7, DATE = 7, SystemDate = 7,
            Bool = 8, CHECK = 8, SystemCheckbox = 8,
            RadioList = 9, RADIO = 9, RelatedTickbox = 9,
            DesignHeader = 12,
            DesignFooter = 13,
            SpecialText = 14, TDEC = 14, VariableCalculated = 14,
            Image = 17, IMAGE = 17, VariableImage = 17,
            VariableAttach = 18,
            VariableNote = 19,
            MultiLine = 20, LONGSTRING = 20, SystemTextarea = 20,
            RelatedMultiselectBoundCheckbox = 21,
            ItemRelatedMultiselectChildCheckbox = 22,
            SystemLabelButton = 23,
            LABELS = 24,
            Address = 25, COMPOUND1 = 25, RelatedPicklistMulti = 25,
            CheckboxList = 26, COMPOUND2 = 26, RelatedPicklistCheckbox = 26,
            /// <summary>
            /// DATETIME (27) is a value of its own, not an alias of Date (7).
            /// </summary>
            DATETIME = 27,
            Module = 28,
            LEINT = 29,
            ListMulti = 30, LIST = 30, SystemListbox = 30,
            LINT = 31,
            LOOKUPS = 32,
            MULTIENTITY = 33,
            RICHTEXT = 34,
            TCLOB = 35,
            TEMAIL = 36,
            TPASS = 37,
            NUMBERTOWORDS = 38,
            MULTILIST = 39
        }

        public enum UserType { RESPONDENT = 1, Employee = 2, Doctor = 3, Administrator = 4 }

        public enum ReportFieldType { Field = 1, Calculation = 2 }

        public enum SurfaceGridEditType { MODAL = 2 }

        public enum BannerType { Home = 1 }

        public enum PictureType { Home = 1 }

        public enum LayoutType { Full = 1, Double = 2 }
    }
}
