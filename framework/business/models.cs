/*
 * Declares the serializable row types that SQLHelper maps by reflection. A table's name is the
 * prefix plus the class name without its first character, and each public read-write property is a
 * column of the same name. Strings outside oDynamicParam start as empty strings and dates as
 * utils.EmptyDate, so a new object saved unchanged writes those values rather than NULL. Every
 * type except oDynamicParam and oAccessUsers has an int recId. When recId is given as the key,
 * xData.SaveTyped inserts for 0 and updates above 0. [Serializable] lets these objects sit in
 * ViewState and the session, as ISurfaceBase and handler.ReturnUser use them.
 */
using System;
using framework_library;

namespace framework_business
{
    // Model types: oXxx maps to table <prefix>Xxx, each property to the column of the same name.

    [Serializable]
    public class oUser
    {
        /// <summary>
        /// ROAM is the userType value 1, the same number that pNums.UserType gives to RESPONDENT.
        /// </summary>
        public enum enumtype { ROAM = 1 }
        public int recId { get; set; }
        public string customerCode { get; set; } = "";
        public string email { get; set; } = "";
        public string password { get; set; } = "";
        public string name { get; set; } = "";
        public string surname { get; set; } = "";
        /// <summary>
        /// Holds a number as a plain int, so it is compared with pNums.UserType by casting; for
        /// example, 4 is Administrator.
        /// </summary>
        public int userType { get; set; }
        public bool isSetup { get; set; }
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oUserShared
    {
        public int recId { get; set; }
        public string userDisplay { get; set; } = "";
    }

    /// <summary>
    /// Each row grants one user one page. handler.ValidatePermission looks for any row that matches
    /// both userId and page, so duplicate rows grant nothing extra and the absence of a row is what
    /// denies access.
    /// </summary>
    [Serializable]
    public class oPermission
    {
        public int recId { get; set; }
        public int userId { get; set; }
        public string page { get; set; } = "";
    }

    /// <summary>
    /// handler.ReturnSetup caches the row with the lowest recId in this table and serves it to the
    /// whole application.
    /// </summary>
    [Serializable]
    public class oSetup
    {
        public int recId { get; set; }
        public string code { get; set; } = "";
        public bool isWebsite { get; set; }
        public string licenceKey { get; set; } = "";
        public string securePath { get; set; } = "";
    }

    /// <summary>
    /// ISurfaceBase.SurfaceApp keeps one of these in ViewState, which needs the type to be
    /// serializable.
    /// </summary>
    [Serializable]
    public class oSurface
    {
        public int recId { get; set; }
        public string name { get; set; } = "";
        public string surface { get; set; } = "";
        public bool isWizzard { get; set; }
        public bool linkUser { get; set; }
        public bool isActive { get; set; }
    }

    /// <summary>
    /// ISurfaceBase.SurfaceAppItem holds the open item in ViewState. A new item has surfaceId 0,
    /// inactive and not deleted until those flags are set.
    /// </summary>
    [Serializable]
    public class oSurfaceItem
    {
        public int recId { get; set; }
        public int surfaceId { get; set; }
        public int createdBy { get; set; }
        public DateTime dateCreated { get; set; } = utils.EmptyDate;
        public int updatedBy { get; set; }
        public DateTime dateUpdated { get; set; } = utils.EmptyDate;
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public bool isWizardCompleted { get; set; }
        public int lastTabCompleted { get; set; }
        public int userLink { get; set; }
    }

    /// <summary>
    /// Has a slot for each kind of value (text, whole number, decimal, date and flag) plus a lookup
    /// id. ISurfaceControlBase.SaveControlData receives it by ref, so a module control can fill it
    /// or replace it with another object.
    /// </summary>
    [Serializable]
    public class oSurfaceFieldData
    {
        public int recId { get; set; }
        public int surfaceId { get; set; }
        public int surfaceItemId { get; set; }
        public int surfaceFieldID { get; set; }
        public int surfaceFieldLookupID { get; set; }
        public string surfaceFieldValueChar { get; set; } = "";
        public int surfaceFieldValueNum { get; set; }
        public decimal surfaceFieldValueDecimal { get; set; }
        public DateTime surfaceFieldValueDate { get; set; } = utils.EmptyDate;
        public bool surfaceFieldValueBool { get; set; }
    }

    /// <summary>
    /// Every flag defaults to false and every number to 0, so a new field stays inactive, optional
    /// and editable until those properties are set.
    /// </summary>
    [Serializable]
    public class oSurfaceField
    {
        public int recId { get; set; }
        public int surfaceId { get; set; }
        public int parentId { get; set; }
        public int sequence { get; set; }
        public string surfaceFieldName { get; set; } = "";
        public string surfaceFieldDisplay { get; set; } = "";
        public int surfaceFieldTypeId { get; set; }
        public int surfaceDateTypeId { get; set; }
        public bool isActive { get; set; }
        public bool isFilter { get; set; }
        public bool isUnique { get; set; }
        public bool isControlled { get; set; }
        public string controlledValue { get; set; } = "";
        public bool isReadOnly { get; set; }
        public bool isComparable { get; set; }
        public bool isHiddenFromWizzard { get; set; }
        public bool required { get; set; }
        public bool alternateView { get; set; }
        public bool defaultToCurrent { get; set; }
        public string defaultValue { get; set; } = "";
        public int accessLevel { get; set; }
        public int action { get; set; }
        public int actionType { get; set; }
        public int actionSource { get; set; }
        public string actionValue { get; set; } = "";
        public int lookupCategory { get; set; }
        public string relationalObject { get; set; } = "";
        public string relationalSurface { get; set; } = "";
        public string relationalValues { get; set; } = "";
        public int relationalFields { get; set; }
    }

    /// <summary>
    /// enumActionType gives the actionType value 2 the name AFFECTSHOWHIDE for comparisons in code.
    /// </summary>
    [Serializable]
    public class oSurfaceAction
    {
        public enum enumActionType { AFFECTSHOWHIDE = 2 }
        public int recId { get; set; }
        public string action { get; set; } = "";
        public int actionType { get; set; }
    }

    [Serializable]
    public class oSurfaceLookup
    {
        public int recId { get; set; }
        public int categoryId { get; set; }
        public string display { get; set; } = "";
        public bool wantsReason { get; set; }
    }

    /// <summary>
    /// surfaceGridEditTypeId is compared by casting with pNums.SurfaceGridEditType, whose only
    /// named value is 2, MODAL.
    /// </summary>
    [Serializable]
    public class oSurfaceGridOptions
    {
        public int recId { get; set; }
        public int surfaceId { get; set; }
        public int addAccessType { get; set; }
        public bool allowEdit { get; set; }
        public bool allowFilter { get; set; }
        public int pagingCount { get; set; }
        public bool showAggregate { get; set; }
        public int surfaceGridEditTypeId { get; set; }
    }

    [Serializable]
    public class oSurfaceGridAggregate
    {
        public int recId { get; set; }
        public int surfaceId { get; set; }
        public int surfaceFieldId { get; set; }
    }

    [Serializable]
    public class oSurfaceItemCode
    {
        public int recId { get; set; }
        public int userId { get; set; }
        public string codePrefix { get; set; } = "";
        public int lastNumber { get; set; }
    }

    /// <summary>
    /// This type is not a table row. xData.GetTypedTableByProc turns each entry into a procedure
    /// argument matched by name, ignoring case, so paramDisplayName must be the parameter name
    /// without @. A null paramObject is sent as SQL NULL.
    /// </summary>
    [Serializable]
    public class oDynamicParam
    {
        public string paramDisplayName { get; set; }
        public object paramObject { get; set; }
    }

    [Serializable]
    public class oModule
    {
        public int recId { get; set; }
        public string module { get; set; } = "";
        public string objectName { get; set; } = "";
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oMedicalPatientVisitLog
    {
        public int recId { get; set; }
        public int surfaceItemId { get; set; }
        public DateTime signInDate { get; set; } = utils.EmptyDate;
        public DateTime signOutDate { get; set; } = utils.EmptyDate;
    }

    [Serializable]
    public class oReport
    {
        public int recId { get; set; }
        public string name { get; set; } = "";
    }

    [Serializable]
    public class oReportField
    {
        public int recId { get; set; }
        public int reportId { get; set; }
        public string reportFieldName { get; set; } = "";
        public int reportFieldTypeId { get; set; }
        public int sequence { get; set; }
        public int surfaceId { get; set; }
        public int surfaceFieldId { get; set; }
    }

    [Serializable]
    public class oContent
    {
        public int recId { get; set; }
        public string title { get; set; } = "";
        public string contentHTML { get; set; } = "";
        public int sequence { get; set; }
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oGallery
    {
        public int recId { get; set; }
        public string title { get; set; } = "";
        public string fileName { get; set; } = "";
        public int pictureTypeId { get; set; }
        public bool isActive { get; set; }
    }

    /// <summary>
    /// handler.ReturnBannerCarousel reads only the isActive rows of one bannerTypeId, ordered by
    /// sequence. fileName is a name under /upload/banner/, and an empty link leaves the image
    /// unlinked.
    /// </summary>
    [Serializable]
    public class oBanner
    {
        public int recId { get; set; }
        public int bannerTypeId { get; set; }
        public string title { get; set; } = "";
        public string fileName { get; set; } = "";
        public string link { get; set; } = "";
        public int sequence { get; set; }
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oPromotion
    {
        public int recId { get; set; }
        public string caption { get; set; } = "";
        public int layoutTypeId { get; set; }
        public bool showOnHome { get; set; }
        public DateTime startDate { get; set; } = utils.EmptyDate;
        public DateTime endDate { get; set; } = utils.EmptyDate;
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oPromotionFile
    {
        public int recId { get; set; }
        public int promotionId { get; set; }
        public string fileName { get; set; } = "";
        public string path { get; set; } = "";
        public bool isActive { get; set; }
    }

    [Serializable]
    public class oExceptions
    {
        public int recId { get; set; }
        public string source { get; set; } = "";
        public string method { get; set; } = "";
        public string Exception { get; set; } = "";
        public string userName { get; set; } = "";
        public DateTime dateCreated { get; set; } = utils.EmptyDate;
    }

    // Second database (xDataAlt, no prefix).
    [Serializable]
    public class oAccessUsers
    {
        /// <summary>
        /// userId is this type's key in place of recId, so callers must pass userId as the key to
        /// SaveTyped. With recId instead, KeyValue finds no property, returns 0, and every save
        /// becomes an insert.
        /// </summary>
        public int userId { get; set; }
        public string userFirstname { get; set; } = "";
        public string userLastname { get; set; } = "";
        public string userEmailAddress { get; set; } = "";
        public bool isActive { get; set; }
        public bool isPurged { get; set; }
    }
}

namespace framework_business
{
    /// <summary>A delayed response of the claims switch, as recorded for the practice.</summary>
    [Serializable]
    public class oMediSwitchResponse
    {
        public int recId { get; set; }
        public string practiceCode { get; set; } = "";
        public string responseId { get; set; } = "";
        public string response { get; set; } = "";
        public DateTime dateReceived { get; set; } = utils.EmptyDate;
    }

    [Serializable]
    public class oLoyaltyMember
    {
        public int recId { get; set; }
        public string name { get; set; } = "";
        public string surname { get; set; } = "";
        public string email { get; set; } = "";
        public bool isActive { get; set; }
    }
}

namespace framework_business
{
    /// <summary>A file attached to a surface item (under upload/attachments/), optionally for one field.</summary>
    [Serializable]
    public class oSurfaceItemAttachment
    {
        public int recId { get; set; }
        public int surfaceItemId { get; set; }
        public string surfaceFieldName { get; set; } = "";
        public string fileName { get; set; } = "";
        public string title { get; set; } = "";
        public DateTime dateCreated { get; set; } = utils.EmptyDate;
    }

    /// <summary>A note on a surface item.</summary>
    [Serializable]
    public class oSurfaceItemNote
    {
        public int recId { get; set; }
        public int surfaceItemId { get; set; }
        public string note { get; set; } = "";
        public int createdBy { get; set; }
        public DateTime dateCreated { get; set; } = utils.EmptyDate;
    }
}
