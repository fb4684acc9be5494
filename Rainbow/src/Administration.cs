using Microsoft.Extensions.Logging;

using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Model;
using Rainbow.SimpleJSON;
using Rainbow.Private;

using Message = Rainbow.Model.Message;
using Environment = Rainbow.Model.Environment;

namespace Rainbow
{
    /// <summary>
    ///     This class is used to performs common administration tasks such as import of onboarding data.
    /// </summary>
    public class Administration
    {
        #region Private attributes
        private readonly ILogger log;
        private readonly Application application;
        private readonly Comparers comparers;

        private string currentContactId = "";
        private string currentContactJid = "";
        private string currentContactBasicNodeJid = "";
        #endregion Private attributes

        #region Public methods

        #region Directory
        /// <summary>
        ///     Creates a single directory contact. This service is using the directory application owned by the authenticated application.
        /// </summary>
        /// <param name="directoryContact">The object describing the directory contact.</param>
        /// <returns>
        ///     an object SdkResult&lt;Rainbow.Model.DirectoryContact&gt;:<br></br>
        ///     - Data is the created DirectoryContact object if the request succeeded or null.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<DirectoryContact>> CreateDirectoryContactAsync(DirectoryContact directoryContact)
        {
            // Create and update share one path; they differ only in HTTP method and in whether the
            // entry id is appended to the URL.
            return await CreateOrUpdateDirectoryContactAsync(create: true, directoryContact);
        }

        /// <summary>
        ///     Updates a single directory contact. This service is using the directory application owned by the authenticated application.
        ///     Warning: In the provided parameter, all the fields will be replaced, thus if no value is set it could imply the deletion one.
        /// </summary>
        /// <param name="directoryContact">The object describing the directory contact.</param>
        /// <returns>
        ///     an object SdkResult&lt;Rainbow.Model.DirectoryContact&gt;:<br></br>
        ///     - Data is the updated DirectoryContact object if the request succeeded or null.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<DirectoryContact>> UpdateDirectoryContactAsync(DirectoryContact directoryContact)
        {
            return await CreateOrUpdateDirectoryContactAsync(create: false, directoryContact);
        }

        internal async Task<SdkResult<DirectoryContact>> CreateOrUpdateDirectoryContactAsync(bool create, DirectoryContact directoryContact)
        {
            if (directoryContact == null)
                return new SdkResult<DirectoryContact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "DirectoryContact", "CreateOrUpdateDirectoryContact"));

            string url;
            string requestMethod;

            if (create)
            {
                url = "api/rainbow/directory/v1.0/entries";
                requestMethod = "POST";
            }
            else
            {
                // No Id check is made here, so an update with a null or empty Id sends a PUT to
                // the collection path.
                url = "api/rainbow/directory/v1.0/entries/" + directoryContact.Id;
                requestMethod = "PUT";
            }

            // convert model to JSON
            string jsonBody = DirectoryContact.ToJson(directoryContact);
            // A null from ToJson means serialisation failed, and the request is never sent.
            if (jsonBody == null)
                return new SdkResult<DirectoryContact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "DirectoryContact", "CreateOrUpdateDirectoryContact"));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                DirectoryContact directoryContactResult = DirectoryContact.FromJson(apiResult.Data, "data");
                if (directoryContactResult != null)
                    return new SdkResult<DirectoryContact>(directoryContactResult);
            }
            else
                return new SdkResult<DirectoryContact>(apiResult.Result);

            // Reached only when the request succeeded but the response could not be parsed into a
            // DirectoryContact.
            return new SdkResult<DirectoryContact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "DirectoryContactData", "CreateOrUpdateDirectoryContact"));
        }

        /// <summary>
        ///     Deletes a single directory contact. This service is using the directory application owned by the authenticated application.
        /// </summary>
        /// <param name="id">The unique ID of the directory contact to delete.</param>
        /// <returns>
        ///     an object SdkResult&lt;Boolean&gt;:<br></br>
        ///     - Data is TRUE if the request succeeded, FALSE otherwise.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<bool>> DeleteDirectoryContactAsync(string id)
        {
            string url = "api/rainbow/directory/v1.0/entries/" + id;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        ///     Get a single directory contact indexed in the directory corresponding to this application. If the contact does not contain all the required data, AdditionalData may completed when calling the method Rainbow.Contacts.GetContactAsync().
        /// </summary>
        /// <param name="id">The id of the directory contact to get.</param>
        /// <returns>
        ///     a Task of SdkResult&lt; DirectoryContact&gt;. If the request is successful, Data property contains a DirectoryContacts object.<br></br>
        ///     If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<DirectoryContact>> GetDirectoryContactAsync(string id)
        {
            string url = "api/rainbow/directory/v1.0/entries/" + id;
            string requestMethod = "GET";

            var parameters = new Dictionary<string, object> { { "format", "full" } };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                DirectoryContact directoryContact = DirectoryContact.FromJson(apiResult.Data, "data");
                if (directoryContact != null)
                    return new SdkResult<DirectoryContact>(directoryContact);
            }
            else
                return new SdkResult<DirectoryContact>(apiResult.Result);

            return new SdkResult<DirectoryContact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "DirectoryContactData", "GetDirectoryContact"));
        }

        /// <summary>
        /// Delete all the directory for a given company.
        /// </summary>
        /// <param name="companyId"> the company ID of the directory to delete.</param>
        /// <returns>
        ///     an object SdkResult&lt;Boolean&gt;:<br></br>
        ///     - Data is TRUE if the request succeeded, FALSE otherwise.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<bool>> DeleteDirectoryAsync(string companyId)
        {
            string url = "api/rainbow/directory/v1.0/companies/" + companyId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        ///     Get all the directory contacts indexed in the directory corresponding to this application.
        /// </summary>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <param name="view">DEPRECATED: To remove in v3.1.0. Optional parameter allowing you to filter on only users, only bots or on both. When not set, the server select the value 'all'.</param>
        /// <param name="tags">Optional parameter allowing you to select directory contact with a particulars tags - tags are coma separated (to be used only with EDGE APIs - hosted with public SDK).</param>
        /// <returns>
        ///     a Task of SdkResult&lt; DirectoryContactsListData&gt;. If the request is successful, Data property contains a DirectoryContactsListData object.<br></br>
        ///     Don't forget to initialize Offset with the next value to call the GetDirectoryContactsListAsync() again in order to get the next directory contacts. Once all directory contacts are retrieved, offset value
        ///     is setup to -1.<br></br>If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<DirectoryContactsListData>> GetDirectoryContactsListAsync(int offset = 0, int limit = 100, string view = "all", string tags = null)
        {
            string url = "api/rainbow/directory/v1.0/entries";
            string requestMethod = "GET";

            var parameters = new Dictionary<string, object>
                             {
                                 { "limit", limit },
                                 { "offset", offset },
                                 { "format", "full" },
                                 { "view", view },
                                 { "sortField", "lastName" }
                             };

            // tags is sent only when it is non-empty; view is always sent, using its default value
            // "all".
            if (!string.IsNullOrEmpty(tags))
                parameters.Add("tags", tags);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                DirectoryContactsListData directoryContactsListData = DirectoryContactsListData.FromJson(apiResult.Data);
                if (directoryContactsListData != null)
                {
                    // The page returned by the server is re-sorted locally with the directory
                    // comparer. That ordering applies only within this page, not across pages.
                    directoryContactsListData.Data.Sort(comparers.DirectoryContactComparer);
                    return new SdkResult<DirectoryContactsListData>(directoryContactsListData);
                }
            }
            else
                return new SdkResult<DirectoryContactsListData>(apiResult.Result);

            return new SdkResult<DirectoryContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "DirectoryContactsListData", "GetDirectoryContactsList"));
        }
        #endregion Directory

        /// <summary>
        ///Get all applications which can sign in against the Rainbow server (OAuth)
        /// </summary>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <returns>
        ///     a Task of SdkResult&lt; ApplicationsInfoListData&gt;. If the request is successful, Data property contains a ApplicationsInfoListData object.<br></br>
        ///     Don't forget to initialize Offset with the next value to call the GetApplicationsAsync() again in order to get the next applications. Once all applications are retrieved, offset value
        ///     is setup to -1.<br></br>If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<ApplicationsInfoListData>> GetApplicationsAsync(int offset = 0, int limit = 100)
        {
            string url = "api/rainbow/applications/v1.0/applications";
            string requestMethod = "GET";

            var parameters = new Dictionary<string, object>
                             {
                                 { "limit", limit },
                                 { "offset", offset },
                                 { "format", "full" },
                             };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                ApplicationsInfoListData applicationsInfoListData = ApplicationsInfoListData.FromJson(apiResult.Data);
                if (applicationsInfoListData != null)
                    return new SdkResult<ApplicationsInfoListData>(applicationsInfoListData);
            }
            else
                return new SdkResult<ApplicationsInfoListData>(apiResult.Result);

            return new SdkResult<ApplicationsInfoListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ApplicationsInfoData", "GetApplications"));
        }

        /// <summary>
        /// Get full application data for a given app id
        /// </summary>
        /// <param name="appId">the identifier of the application to get</param>
        /// <returns>
        ///     a Task of SdkResult&lt; ApplicationInfo&gt;. If the request is successful, Data property contains a ApplicationInfoData object.<br></br>
        ///     If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<ApplicationInfo>> GetApplicationAsync(string appId)
        {
            string url = "api/rainbow/applications/v1.0/applications/" + appId;
            string requestMethod = "GET";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
            if (apiResult.Success)
            {
                ApplicationInfo applicationInfo = ApplicationInfo.FromJson(apiResult.Data, "data");
                if (applicationInfo != null)
                    return new SdkResult<ApplicationInfo>(applicationInfo);
            }
            else
                return new SdkResult<ApplicationInfo>(apiResult.Result);

            return new SdkResult<ApplicationInfo>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ApplicationInfoData", "GetApplication"));
        }

        /// <summary>
        /// Update an existing application
        /// </summary>
        /// <param name="applicationInfo">The ApplicationInfo object containing the new data to be updated</param>
        /// <returns>
        ///     a Task of SdkResult&lt; ApplicationInfo&gt;. If the request is successful, Data property contains a ApplicationInfo object.<br></br>
        ///     If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<ApplicationInfo>> UpdateApplicationAsync(ApplicationInfo applicationInfo)
        {
            string url = "api/rainbow/applications/v1.0/applications/" + applicationInfo.Id;
            string requestMethod = "PUT";

            string jsonBody = ApplicationInfo.ToJson(applicationInfo);
            if (jsonBody == null)
                return new SdkResult<ApplicationInfo>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "ApplicationInfo", "UpdateApplication"));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                ApplicationInfo applicationInfoResult = ApplicationInfo.FromJson(apiResult.Data, "data");
                if (applicationInfoResult != null)
                    return new SdkResult<ApplicationInfo>(applicationInfoResult);
            }
            else
                return new SdkResult<ApplicationInfo>(apiResult.Result);

            return new SdkResult<ApplicationInfo>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ApplicationInfoData", "UpdateApplication"));
        }

        #region Themes
        /// <summary>
        ///     Get the list of availables themes.
        /// </summary>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <returns>
        ///     a Task of SdkResult&lt; ThemesListData&gt;. If the request is successful, Data property contains a ThemesListData object.<br></br>
        ///     Don't forget to initialize Offset with the next value to call the GetAvailableThemesAsync() again in order to get the next themes. Once all themes are retrieved, offset value
        ///     is setup to -1.<br></br>If the request failed, Data property is null and Result property contains the error.
        /// </returns>
        public async Task<SdkResult<ThemesListData>> GetAvailableThemesAsync(int offset = 0, int limit = 100)
        {
            string url = "api/rainbow/admin/v1.0/themes";
            string requestMethod = "GET";

            var parameters = new Dictionary<string, object>
                             {
                                 { "limit", limit },
                                 { "offset", offset },
                                 { "format", "full" },
                             };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                ThemesListData themesResult = ThemesListData.FromJson(apiResult.Data);
                if (themesResult != null)
                    return new SdkResult<ThemesListData>(themesResult);
            }
            else
                return new SdkResult<ThemesListData>(apiResult.Result);

            return new SdkResult<ThemesListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ThemesData", "GetAvailableThemes"));
        }

        /// <summary>
        /// Delete a theme.
        /// </summary>
        /// <param name="themeId"> the theme id of the theme created to delete.</param>
        /// <returns>
        ///     an object SdkResult&lt;Boolean&gt;:<br></br>
        ///     - Data is TRUE if the request succeeded, FALSE otherwise.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<bool>> DeleteThemeAsync(string themeId)
        {
            string url = "api/rainbow/admin/v1.0/themes/" + themeId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Create a theme.
        /// </summary>
        /// <param name="theme"> A Theme object filled with attributes to define a theme to create.</param>
        /// <returns>
        ///     an object SdkResult&lt;Theme&gt;:<br></br>
        ///     - Data is the created Theme object if the request succeeded or null.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<Theme>> CreateThemeAsync(Theme theme)
        {
            return await CreateOrUpdateThemeAsync(create: true, theme);
        }

        /// <summary>
        /// Update a theme.
        /// </summary>
        /// <param name="theme"> A Theme object filled with updated attributes of the theme define by its themeId(*).</param>
        /// <returns>
        ///     an object SdkResult&lt;Theme&gt;:<br></br>
        ///     - Data is the updated Theme object if the request succeeded or null.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<Theme>> UpdateThemeAsync(Theme theme)
        {
            return await CreateOrUpdateThemeAsync(create: false, theme);
        }

        internal async Task<SdkResult<Theme>> CreateOrUpdateThemeAsync(bool create, Theme theme)
        {
            if (theme == null)
                return new SdkResult<Theme>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "Theme", "CreateOrUpdateTheme"));

            string url;
            string requestMethod;

            if (create)
            {
                url = "api/rainbow/admin/v1.0/themes";
                requestMethod = "POST";
            }
            else
            {
                url = "api/rainbow/admin/v1.0/themes/" + theme.Id;
                requestMethod = "PUT";
            }

            // convert model to JSON
            string jsonBody = Theme.ToJson(theme);
            if (jsonBody == null)
                return new SdkResult<Theme>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "Theme", "CreateOrUpdateTheme"));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Theme themeResult = Theme.FromJson(apiResult.Data, "data");
                if (themeResult != null)
                    return new SdkResult<Theme>(themeResult);
            }
            else
                return new SdkResult<Theme>(apiResult.Result);

            return new SdkResult<Theme>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ThemeData", "CreateOrUpdateTheme"));
        }

        /// <summary>
        ///  Gets the avatar photo of a theme.<br></br>
        /// The byte[] object's format is JPEG.<br></br><br></br>
        /// Warning: a default avatar is returned if the theme does not have an avatar. Thus, do not rely on the result to determine if the themeId is valid.
        /// </summary>
        /// <param name="themeId">Identifier of the theme</param>
        /// <param name="size">Size in px of the image. Default is 80px.</param>
        /// <returns>
        ///     A SdkResult&lt;byte[]&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<byte[]>> GetAvatarThemeAsync(string themeId, int size = 80)
        {
            string url = "api/theme-avatar/" + themeId;
            return await Util.RestRequestGetAvatarAsync(application.HttpClient, url, size).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the avatar of the given theme.
        /// </summary>
        /// <param name="themeId">Identifier of the theme</param>
        /// <returns>
        ///     A SdkResult&lt;bool&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<bool>> DeleteAvatarThemeAsync(string themeId)
        {
            string url = "api/rainbow/admin/v1.0/themes/" + themeId + "/avatar";
            return await Util.RestRequestDeleteAvatarAsync(application.HttpClient, url).ConfigureAwait(false);
        }

        /// <summary>
        /// Update the avatar photo in Rainbow of the given theme.<br></br>
        /// The format and the size of the theme's avatar to be uploaded must be:<br></br>
        ///     - Format: only jpeg/png formats are accepted<br></br>
        ///     - Size: the maximum size is 200 x 200 pixels. Note that if the image is bigger, the server will resize it.
        /// </summary>
        /// <param name="themeId">Identifier of the theme</param>
        /// <param name="data">Byte array representing the image to be uploaded</param>
        /// <param name="format">String object representing the image format used: "jpg" (or "jpeg"), "png", "gif", or "tif" (or "tiff")</param>
        /// <returns>
        ///     A SdkResult&lt;bool&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<bool>> UpdateAvatarThemeAsync(string themeId, byte[] data, string format)
        {
            string url = "api/rainbow/admin/v1.0/themes/" + themeId + "/avatar";
            return await Util.RestRequestPostAvatarAsync(application.HttpClient, url, "UpdateAvatarTheme", data, format).ConfigureAwait(false);
        }
        #endregion Themes

        #region Organisations
        /// <summary>
        ///     Fetches all organisations available according to the given access rights.
        /// </summary>
        /// <param name="format">Optional format of result</param>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <returns>
        ///     A SdkResult&lt;OrganisationsListData&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<OrganisationsListData>> GetOrganisationsAsync(string format, int offset = 0, int limit = 100)
        {
            string url = "api/rainbow/admin/v1.0/organisations";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, object>
            {
                {"limit", limit},
                {"offset", offset},
                {"format", format},
                {"sortField", "name"},
                {"sortOrder", 1}
            };
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                OrganisationsListData orgsData = OrganisationsListData.FromJson(apiResult.Data, null);
                if (orgsData != null)
                    return new SdkResult<OrganisationsListData>(orgsData);
            }
            else
                return new SdkResult<OrganisationsListData>(apiResult.Result);

            return new SdkResult<OrganisationsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "OrganisationsResult", "GetOrganisations"));
        }

        /// <summary>
        /// Create an organisation.
        /// </summary>
        /// <param name="organisation"> Organisation object filled with info to create(like organisation name, status etc) </param>
        /// <returns>
        /// A task of SdkResult contain the Organisation object or Null if failure
        /// </returns>
        public async Task<SdkResult<Organisation>> CreateOrganisationAsync(Organisation organisation)
        {
            return await CreateOrUpdateOrganisationAsync(create: true, organisation);
        }

        /// <summary>
        /// Update an organisation.
        /// </summary>
        /// <param name="organisation"> Organisation object filled with info to update (like new organisation name, new status etc) only organisation Id is mandatory</param>
        /// <returns>
        /// A task of SdkResult contain the Organisation object or Null if failure
        /// </returns>
        public async Task<SdkResult<Organisation>> UpdateOrganisationAsync(Organisation organisation)
        {
            return await CreateOrUpdateOrganisationAsync(create: false, organisation);
        }

        internal async Task<SdkResult<Organisation>> CreateOrUpdateOrganisationAsync(bool create, Organisation organisation)
        {
            // Name is required for both create and update; Id is required only for update.
            // Visibility falls back to "private" when empty, so an update without a visibility
            // resets it to "private".
            if (organisation == null || string.IsNullOrEmpty(organisation.Name) || (!create && string.IsNullOrEmpty(organisation.Id)))
                return new SdkResult<Organisation>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "Organisation", "CreateOrUpdateOrganisation"));

            string url;
            string requestMethod;

            if (create)
            {
                url = "api/rainbow/admin/v1.0/organisations";
                requestMethod = "POST";
            }
            else
            {
                url = "api/rainbow/admin/v1.0/organisations/" + organisation.Id;
                requestMethod = "PUT";
            }

            // Only name and visibility are sent, so any other fields set on the Organisation
            // object are never transmitted.
            var bodyParams = new Dictionary<string, dynamic>
            {
                { "name", organisation.Name },
                { "visibility", string.IsNullOrEmpty(organisation.Visibility) ? "private" : organisation.Visibility }
            };
            string jsonBody = UtilJson.ToJson(bodyParams);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Organisation organisationResult = Organisation.FromJson(apiResult.Data, "data");
                if (organisationResult != null)
                    return new SdkResult<Organisation>(organisationResult);
            }
            else
                return new SdkResult<Organisation>(apiResult.Result);

            return new SdkResult<Organisation>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "OrganisationData", "CreateOrUpdateOrganisation"));
        }

        /// <summary>
        /// Delete an organisation.
        /// </summary>
        /// <param name="organisationId"> Id of the organisation to delete </param>
        /// <returns>
        /// A task of SdkResult contain true or false depend if success or failure
        /// </returns>
        public async Task<SdkResult<bool>> DeleteOrganisationAsync(string organisationId)
        {
            string url = "api/rainbow/admin/v1.0/organisations/" + organisationId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Remove a company from an organisation.
        /// </summary>
        /// <param name="organisationId">Id of the organisation to remove the company</param>
        /// <param name="companyId">Id of the company to delete</param>
        /// <returns>
        /// A task of SdkResult contain true or false depend if success or failure
        /// </returns>
        public async Task<SdkResult<bool>> RemoveCompanyFromOrganisationAsync(string organisationId, string companyId)
        {
            string url = "api/rainbow/admin/v1.0/organisations/" + organisationId + "/companies/" + companyId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Add a company to an organisation
        /// </summary>
        /// <param name="organisationId">Id of the organisation to add a company</param>
        /// <param name="companyId">Id of the company to add</param>
        /// <returns>
        /// A task of SdkResult contain true or false depend if success or failure
        /// </returns>
        public async Task<SdkResult<bool>> AddCompanyToOrganisationAsync(string organisationId, string companyId)
        {
            string url = "api/rainbow/admin/v1.0/organisations/" + organisationId + "/companies";
            string requestMethod = "POST";

            var bodyParams = new Dictionary<string, dynamic>
            {
                {"companyId", companyId }
            };
            string jsonBody = UtilJson.ToJson(bodyParams);

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
        }
        #endregion Organisations

        #region Offers & Subscriptions
        /// <summary>
        ///     Fetches all offer subscriptions of a specific company given by its companyId.
        /// </summary>
        /// <param name="companyId">Identifier of the company to retrieve the offer subscriptions.</param>
        /// <param name="format">Optional format of result</param>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <returns>
        ///     A SdkResult&lt;CompanyOffersListData&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<CompanyOffersListData>> GetCompanyOffersAsync(string companyId, string format, int offset = 0, int limit = 100)
        {
            string url = "/api/rainbow/subscription/v1.0/companies/" + companyId + "/offers";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, object>
                             {
                                 { "limit", limit },
                                 { "offset", offset },
                                 { "format", format }
                             };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                CompanyOffersListData offersResult = CompanyOffersListData.FromJson(apiResult.Data);
                if (offersResult != null)
                    return new SdkResult<CompanyOffersListData>(offersResult);
            }
            else
                return new SdkResult<CompanyOffersListData>(apiResult.Result);

            return new SdkResult<CompanyOffersListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyOffersListData", "GetCompanyOffers"));
        }

        /// <summary>
        ///     Fetches all company subscriptions of a specific company given by its companyId.
        /// </summary>
        /// <param name="companyId">Identifier of the company to retrieve the subscriptions.</param>
        /// <param name="format">Optional format of result</param>
        /// <param name="terminated">Filter in or out the terminated subscriptions</param>
        /// <returns>
        ///     A SdkResult&lt;List&lt;CompanySubscription&gt;&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<List<CompanySubscription>>> GetCompanySubscriptionsAsync(string companyId, string format, bool terminated)
        {
            string url = "/api/rainbow/subscription/v1.0/companies/" + companyId + "/subscriptions";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, object>
                             {
                                 { "showTerminated", terminated },
                                 { "format", format },
                             };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                CompanySubscriptionsListData subscriptionsResult = CompanySubscriptionsListData.FromJson(apiResult.Data);
                if (subscriptionsResult != null)
                    return new SdkResult<List<CompanySubscription>>(subscriptionsResult.Data);
            }
            else
                return new SdkResult<List<CompanySubscription>>(apiResult.Result);

            return new SdkResult<List<CompanySubscription>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanySubscriptionsListData", "GetCompanySubscriptions"));
        }

        public async Task<SdkResult<List<CompanySubscription>>> GetUserSubscriptionsAsync(string userId)
        {
            string url = "/api/rainbow/admin/v1.0/users/" + userId + "/profiles";
            string requestMethod = "GET";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
            if (apiResult.Success)
            {
                CompanySubscriptionsListData subscriptionsResult = CompanySubscriptionsListData.FromJson(apiResult.Data);
                if (subscriptionsResult != null)
                    return new SdkResult<List<CompanySubscription>>(subscriptionsResult.Data);
            }
            else
                return new SdkResult<List<CompanySubscription>>(apiResult.Result);

            return new SdkResult<List<CompanySubscription>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanySubscriptionsListData", "GetUserSubscription"));
        }

        public async Task<SdkResult<bool>> SetUserSubscriptionAsync(string userId, string subscriptionId)
        {
            string url = "/api/rainbow/admin/v1.0/users/" + userId + "/profiles/subscriptions/" + subscriptionId;
            string requestMethod = "POST";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        public async Task<SdkResult<bool>> DeleteUserSubscriptionAsync(string userId, string subscriptionId)
        {
            string url = "/api/rainbow/admin/v1.0/users/" + userId + "/profiles/subscriptions/" + subscriptionId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Set an offer subscription to a specified company (companyId). It is possible to overload the max number of users allowed to this subscription.
        /// </summary>
        /// <param name="maxNumberUsers">Max number of user allowed in the company. If not specified, take the max number of users available in the offer.</param>
        public async Task<SdkResult<CompanySubscription>> SetCompanySubscriptionAsync(string companyId, string offerId, int maxNumberUsers = 0)
        {
            string url = "/api/rainbow/subscription/v1.0/companies/" + companyId + "/subscriptions";
            string requestMethod = "POST";
            var parameters = new Dictionary<string, dynamic>
                            {

                                { "offerId", offerId }
                            };
            // Zero or a negative value omits maxNumberUsers, so the offer's own maximum applies.
            if (maxNumberUsers > 0)
            {
                parameters.Add("maxNumberUsers", maxNumberUsers);
            }

            string jsonBody = UtilJson.ToJson(parameters);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanySubscription subscription = CompanySubscription.FromJson(apiResult.Data, "data");
                if (subscription != null)
                    return new SdkResult<CompanySubscription>(subscription);
            }
            else
                return new SdkResult<CompanySubscription>(apiResult.Result);

            return new SdkResult<CompanySubscription>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanySubscription", "CreateCompanySubscription"));
        }

        public async Task<SdkResult<bool>> DeleteCompanySubscriptionAsync(string companyId, string subscriptionId)
        {
            string url = "/api/rainbow/subscription/v1.0/companies/" + companyId + "/subscriptions/" + subscriptionId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Update a company subscription to specified the maximum of users that can be registered.
        /// </summary>
        /// <param name="maxNumberUsers">Max number of user allowed in the company. If not specified, take the max number of users available in the offer.</param>
        public async Task<SdkResult<CompanySubscription>> UpdateCompanySubscriptionAsync(string companyId, string subscriptionId, int maxNumberUsers = 0)
        {
            string url = "/api/rainbow/subscription/v1.0/companies/" + companyId + "/subscriptions/" + subscriptionId;
            string requestMethod = "PUT";
            var parameters = new Dictionary<string, dynamic>();
            // With no positive maxNumberUsers, the PUT body is an empty JSON object.
            if (maxNumberUsers > 0)
            {
                parameters.Add("maxNumberUsers", maxNumberUsers);
            }
            string jsonBody = UtilJson.ToJson(parameters);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanySubscription subscription = CompanySubscription.FromJson(apiResult.Data, "data");
                if (subscription != null)
                    return new SdkResult<CompanySubscription>(subscription);
            }
            else
                return new SdkResult<CompanySubscription>(apiResult.Result);

            return new SdkResult<CompanySubscription>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanySubscription", "UpdateCompanySubscription"));
        }

        #endregion Offers & Subscriptions

        #region JoinCompany
        /// <summary>
        /// delete a join company link
        /// </summary>
        /// <param name="companyId">Id of the company to delete the link to join. Only admin of the company can call this service </param>
        /// <param name="joinCompanyLinkId">Id of the link to join the company to delete</param>
        public async Task<SdkResult<bool>> DeleteJoinCompanyLinkAsync(string companyId, string joinCompanyLinkId)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/join-companies/links/" + joinCompanyLinkId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        ///Fetches all join company links of a specific company.
        /// </summary>
        /// <param name="format">Format of the data (default, medium or full)</param>
        /// <param name="offset">Index of the first result of the list (Optional)</param>
        /// <param name="limit">Number of results that will be returned (Optional)</param>
        /// <param name="companyId">Optional identifier of the company to retrieve the offer subscriptions.</param>
        /// <param name="fromExpirationDate">Optional expiration date from which to retrieve the links</param>
        /// <param name="toExpirationDate">Optional expiration date until which to retrieve the links</param>
        /// <returns>
        ///     A SdkResult&lt;JoinCompanyLinksListData&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<JoinCompanyLinksListData>> GetJoinCompanyLinksAsync(string format, int offset, int limit, string companyId, DateTime? fromExpirationDate = null, DateTime? toExpirationDate = null)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/join-companies/links";
            string requestMethod = "GET";
            // This is a GET request, yet companyId is also serialised into a body; the id is
            // already part of the URL.
            var bodyParams = new Dictionary<string, dynamic>
            {
                { "companyId", companyId }
            };
            string jsonBody = UtilJson.ToJson(bodyParams);
            var parameters = new Dictionary<string, dynamic>
                             {
                                 { "limit", limit },
                                 { "offset", offset },
                                 { "format", format }
                             };
            // Both expiration filters skip DateTime.MinValue as well as null, and both are sent in
            // round-trip ("o") format.
            if (fromExpirationDate.HasValue && fromExpirationDate != DateTime.MinValue)
            {
                parameters.Add("fromExpirationDate", fromExpirationDate.Value.ToString("o"));
            }
            if (toExpirationDate.HasValue && toExpirationDate != DateTime.MinValue)
            {
                parameters.Add("toExpirationDate", toExpirationDate.Value.ToString("o"));
            }

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                JoinCompanyLinksListData joinCompanyLinkResult = JoinCompanyLinksListData.FromJson(apiResult.Data);
                if (joinCompanyLinkResult != null)
                    return new SdkResult<JoinCompanyLinksListData>(joinCompanyLinkResult);
            }
            else
                return new SdkResult<JoinCompanyLinksListData>(apiResult.Result);

            return new SdkResult<JoinCompanyLinksListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JoinCompanyLinksResult", "GetJoinCompanyLinks"));
        }

        /// <summary>
        ///Create one join company link of a specific company.
        /// </summary>
        /// <param name="maxUsers">Number of time the lik can be used.</param>
        /// <param name="expirationDate">Date/time in ISO 8601 (Format: 2016-10-22T16:38:41.00Z).</param>
        /// <param name="companyId">Unique identifier of the company where we want to create the link.</param>
        /// <returns>
        ///     A SdkResult&lt;JoinCompanyLink&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<JoinCompanyLink>> CreateJoinCompanyLinkAsync(string companyId, int maxUsers, DateTime? expirationDate = null)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/join-companies/links";
            string requestMethod = "POST";
            var parameters = new Dictionary<string, dynamic>();
            // maxUsers of zero or below leaves the field out, which lets the server apply its own
            // limit.
            if (maxUsers > 0)
            {
                parameters.Add("maxNumberUsers", maxUsers);
            }
            // DateTime.MinValue is treated the same as null and omitted. The value is sent in
            // round-trip ("o") ISO 8601 format.
            if (expirationDate.HasValue && expirationDate != DateTime.MinValue)
            {
                parameters.Add("expirationDate", expirationDate.Value.ToString("o"));
            }

            // With neither a user limit nor an expiration date, an empty body is sent rather than
            // an empty JSON object.
            string jsonBody = parameters.Count > 0 ? UtilJson.ToJson(parameters) : "";
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                JoinCompanyLink joinCompanyLinkResult = JoinCompanyLink.FromJson(apiResult.Data, "data");
                if (joinCompanyLinkResult != null)
                    return new SdkResult<JoinCompanyLink>(joinCompanyLinkResult);
            }
            else
                return new SdkResult<JoinCompanyLink>(apiResult.Result);

            return new SdkResult<JoinCompanyLink>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JoinCompanyLinkData", "CreateJoinCompanyLink"));
        }

        /// <summary>
        ///     From a complete bubble link provided in the user interface, retrieve the domain name it points to.
        /// </summary>
        /// <param name="bubbleLink">The bubble link from which we want to get the domain name.</param>
        /// <returns>The domain name of the bubble link.</returns>
        public static string GetDomainNameFromBubbleLink(string bubbleLink)
        {
            return Util.GetDomainNameFromBubbleLink(bubbleLink);
        }

        public async Task<SdkResult<Contact>> CreateSelfRegisteredUserAsync(string loginEmail,
            string password, string idType, string id, string firstName, string lastName, string nickName, bool? isInitialized)
        {
            // Only the exact, case-sensitive strings "CompanyLink" and "BubbleLink" are accepted.
            if (!((idType == "CompanyLink") || (idType == "BubbleLink")))
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "idType", "CreateSelfRegisteredUser"));
            }
            if (string.IsNullOrWhiteSpace(id))
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "id", "CreateSelfRegisteredUser"));
            }

            string url = "api/rainbow/enduser/v1.0/users/self-register";
            string requestMethod = "POST";
            var bodyParams = new Dictionary<string, dynamic>()
            {
                { "password", password },
                { "loginEmail", loginEmail },
                { "firstName", firstName },
                { "lastName", lastName },
                { "nickName", nickName },
                { "isInitialized", isInitialized },
            };

            // A company link id is sent as is, while a bubble link is reduced to its open-invite
            // id first; a link from which no id can be extracted is rejected before any request is
            // made.
            if (idType == "CompanyLink")
            {
                bodyParams.Add("joinCompanyLinkId", id);
            }
            else if (idType == "BubbleLink")
            {
                string openInviteId = Util.GetOpenInviteIdFromBubbleLink(id);
                if (string.IsNullOrWhiteSpace(openInviteId))
                {
                    return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "id (cannot get OpenInviteId)", "CreateSelfRegisteredUser"));
                }
                bodyParams.Add("openInviteId", openInviteId);
            }


            string jsonBody = UtilJson.ToJson(bodyParams);
            // The trailing false matches the TV calls, whose comment says it stops the login from
            // being used to verify the request; this fits self-registration, since the user does
            // not exist yet.
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody, null, "application/json", null, false).ConfigureAwait(false);

            if (apiResult.Success)
            {
                Contact contact = Contact.FromJson(false, apiResult.Data, "data");
                if (contact != null)
                    return new SdkResult<Contact>(contact);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Contact", "CreateSelfRegisteredUser"));
        }
        #endregion JoinCompany

        #region Companies

        /// <summary>
        ///     Fetches all companies available according to the given access rights.
        /// </summary>
        /// <param name="format">Desired format of the result</param>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <param name="organisationId">organisation Id to filter the company</param>
        /// <param name="name">Company name to filter the result</param>
        /// <returns>
        ///     A SdkResult&lt;CompaniesListData&gt; object indicating the success or the failure of the operation.
        /// </returns>
        public async Task<SdkResult<CompaniesListData>> GetCompaniesAsync(string format, int offset, int limit, string organisationId, string name)
        {
            string url = "api/rainbow/admin/v1.0/companies";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
            {
                {"limit", limit},
                {"offset", offset},
                {"format", format}
            };

            if (!string.IsNullOrEmpty(organisationId))
                parameters.Add("organisationId", organisationId);

            if (!string.IsNullOrEmpty(name))
                parameters.Add("name", name);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                CompaniesListData companiesResult = CompaniesListData.FromJson(apiResult.Data);
                if (companiesResult != null)
                    return new SdkResult<CompaniesListData>(companiesResult);
            }
            else
                return new SdkResult<CompaniesListData>(apiResult.Result);

            return new SdkResult<CompaniesListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompaniesResult", "CreateSelfRegisteredUser"));
        }

        /// <summary>
        /// Fetch the company given its company id
        /// </summary>
        /// <param name="companyId">Unique identifier of the company to fetch.</param>
        /// <param name="format">Desired format of the result</param>
        /// <returns>
        /// A task object with the Company found, null if fail. Please consult SdkResult object for more details
        /// </returns>
        public async Task<SdkResult<Company>> GetCompanyAsync(string companyId, string format)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId;
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
                             {
                                 {"format", format}
                             };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Company company = Company.FromJson(apiResult.Data, "data");
                if (company != null)
                    return new SdkResult<Company>(company);
            }
            else
                return new SdkResult<Company>(apiResult.Result);

            return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyData", "GetCompany"));
        }


        public async Task<SdkResult<Company>> CreateCompanyAsync(string name, string country, string state, string companyOfferType = "freemium")
        {
            string url = "api/rainbow/admin/v1.0/companies";
            string requestMethod = "POST";
            // Empty strings are turned into null so that the JSON body carries null rather than
            // "". An empty offer type falls back to "freemium".
            if (string.IsNullOrEmpty(state))
            {
                state = null;
            }
            if (string.IsNullOrEmpty(country))
            {
                country = null;
            }
            if (string.IsNullOrEmpty(companyOfferType))
            {
                companyOfferType = "freemium";
            }
            var bodyParams = new Dictionary<string, dynamic>
            {
                {"name", name},
                {"country", country},
                {"state", state },
                { "offerType", companyOfferType }
            };
            string jsonBody = UtilJson.ToJson(bodyParams);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Company companyResult = Company.FromJson(apiResult.Data, "data");
                if (companyResult != null)
                    return new SdkResult<Company>(companyResult);
            }
            else
                return new SdkResult<Company>(apiResult.Result);

            return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyData", "CreateCompany"));
        }

        /// <summary>
        /// delete the company given by the companyId
        /// </summary>
        /// <param name="companyId">Id of the company to delete</param>
        /// <returns>
        /// A task of SdkResult with data true or false of success or failure. Please consult SdkResult object for more details
        /// </returns>
        public async Task<SdkResult<bool>> DeleteCompanyAsync(string companyId)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// update the company given by the company object
        /// </summary>
        /// <param name="company"> Company object to update. The id field of the company have to be filled</param>
        /// <returns>
        /// A task object with the Company updated, null if fail. Please consult SdkResult object for more details
        /// </returns>
        public async Task<SdkResult<Company>> UpdateCompanyAsync(Company company)
        {
            if (company == null)
                return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "Company", "UpdateCompany"));

            string url = "api/rainbow/admin/v1.0/companies/" + company.Id;
            string requestMethod = "PUT";

            string jsonBody = Company.ToJson(company);
            if (jsonBody == null)
                return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "Company", "UpdateCompany"));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Company companyResult = Company.FromJson(apiResult.Data, "data");
                if (companyResult != null)
                    return new SdkResult<Company>(companyResult);
            }
            else
                return new SdkResult<Company>(apiResult.Result);

            return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyData", "UpdateCompany"));
        }

        /// <summary>
        /// Send an Invitation Email to a user specified by its email to a company identified by companyId
        /// </summary>
        /// <param name="email"> email of the user who will receive this invitation</param>
        /// <param name="companyId">Id of the company where a user will be invited</param>
        /// <param name="message"> the invitation message in the email</param>
        /// <param name="language"> the language of the email to send</param>
        /// <returns>
        /// A task of SdkResult where data is true or false depends of the success or failure of sending email
        /// </returns>
        public async Task<SdkResult<bool>> InviteUserInCompanyAsync(string email, string companyId, string message, string language = "en-US")
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/join-companies/invitations";
            string requestMethod = "POST";
            var bodyParams = new Dictionary<string, dynamic>
            {
                {"email", email },
                { "lang", language},
                { "customMessage", message}
            };
            string jsonBody = UtilJson.ToJson(bodyParams);

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
        }

        /// <summary>
        /// The customData object is replaced in full on every call. A null dictionary sends an
        /// empty object, which is how DeleteCompanyCustomDataAsync clears the data.
        /// </summary>
        public async Task<SdkResult<bool>> UpdateCompanyCustomDataAsync(string companyId, Dictionary<string, object> customData)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId;
            string requestMethod = "PUT";
            string customDataValue;
            if (customData == null)
            {
                customDataValue = "{\"customData\":{}}";
            }
            else
            {
                string customDataString = UtilJson.ToJson(customData);
                // The body is assembled by concatenating strings around the serialised dictionary,
                // so customData always ends up as a nested object under the "customData" key.
                customDataValue = "{\"customData\":" + customDataString + "}";
            }

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod, customDataValue).ConfigureAwait(false);
        }

        public async Task<SdkResult<bool>> DeleteCompanyCustomDataAsync(string companyId)
        {
            return await UpdateCompanyCustomDataAsync(companyId, null).ConfigureAwait(false);
        }
        #endregion Companies

        /// <summary>
        /// Send a Rainbow chat message from a user to another user.
        /// </summary>
        /// <param name="fromUserId"> the user id of the sender. The application must have the administrator privilege.</param>
        /// <param name="toUserId"> the user id of the recipient.</param>
        /// <param name="message"> the chat text of the message.</param>
        /// <returns>
        /// A task of SdkResult where data is true or false depends of the success or failure of sending the message
        /// </returns>
        public async Task<SdkResult<bool>> SendMessageAsync(string fromUserId, string toUserId, string message)
        {
            if (string.IsNullOrEmpty(fromUserId))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "fromUserId", "SendMessageAsync"));

            if (string.IsNullOrEmpty(toUserId))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "toUserId", "SendMessageAsync"));

            if (string.IsNullOrEmpty(message))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "message", "SendMessageAsync"));

            string url = "api/rainbow/admin/v1.0/notifications/im";
            string requestMethod = "POST";

            var bodyParams = new Dictionary<string, dynamic>
            {
                { "fromUserId", fromUserId },
                { "toUserId", toUserId },
                { "imBody", message }
            };

            string jsonBody = UtilJson.ToJson(bodyParams);
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod, jsonBody);
        }

        /// <summary>
        /// Fetch all users
        /// </summary>
        /// <param name="fullFormat">if true return full format of the user information. Otherwise return medium</param>
        /// <param name="offset">Index of the first result of the list</param>
        /// <param name="limit">Number of results wanted</param>
        /// <param name="filterCompanyId">Only for server admin, used to fetch users created only for this company</param>
        /// <param name="filterSiteId">Optional. Used identifier of the site for further filtering</param>
        /// <param name="filterIsTerminated">Optional. Set to TRUE in order to filter users to select only the terminated ones (i.e. users having isTerminated attribute set to TRUE). Set to FALSE or do not set this parameter in order to select all users.</param>
        /// <param name="sortFieldName">Optional. Used to sort the result by providing a field name. </param>
        /// <returns>
        /// The List of contacts
        /// </returns>
        public async Task<SdkResult<ContactsListData>> GetUsersAsync(bool fullFormat, int offset, int limit, string filterCompanyId, string filterSiteId, bool? filterIsTerminated, string sortFieldName)
        {
            string url = "api/rainbow/admin/v1.0/users";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
            {
                {"limit", limit},
                {"offset", offset},
                {"format", fullFormat ? "full" : "medium"}
            };

            if (!string.IsNullOrEmpty(filterCompanyId))
                parameters.Add("companyId", filterCompanyId);

            if (!string.IsNullOrEmpty(filterSiteId))
                parameters.Add("siteId", filterSiteId);

            // The filter is sent as the strings "true" or "false"; when it is null, no filter is
            // sent at all.
            if (filterIsTerminated != null)
                parameters.Add("isTerminated", filterIsTerminated == true ? "true" : "false");

            // The first letter of the sort field is lower-cased, so a property name such as
            // "LastName" becomes the "lastName" field name the server uses.
            if (!string.IsNullOrEmpty(sortFieldName))
                parameters.Add("sortField", Util.FirstLetterToLowerCase(sortFieldName));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                ContactsListData dataResult = ContactsListData.FromJson(fullFormat, apiResult.Data);
                if (dataResult != null)
                    return new SdkResult<ContactsListData>(dataResult);
            }
            else
                return new SdkResult<ContactsListData>(apiResult.Result);

            return new SdkResult<ContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "GetUsersAsync"));
        }

        /// <summary>
        /// Get the contact info given by its userId
        /// </summary>
        /// <param name="userId">Unique identifier of the user to fetch.</param>
        /// <param name="fullFormat">Optional format of the requested user.</param>
        public async Task<SdkResult<Contact>> GetUserAsync(string userId, bool fullFormat)
        {
            string url = "api/rainbow/admin/v1.0/users/" + userId;
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
            {
                { "format", fullFormat ? "full" : "medium"}
            };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Contact contact = Contact.FromJson(fullFormat, apiResult.Data, "data");
                if (contact != null)
                    return new SdkResult<Contact>(contact);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "GetUser"));
        }

        /// <summary>
        /// Delete the user given by its userId
        /// </summary>
        /// <param name="userId"> the id of the user to delete</param>
        /// <returns>
        /// Task of SdkResult with data true or false of success or failure
        /// </returns>
        public async Task<SdkResult<bool>> DeleteUserAsync(string userId)
        {
            string url = "api/rainbow/admin/v1.0/users/" + userId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Create one user
        /// </summary>
        /// <param name="loginEmail">user email</param>
        /// <param name="password">user password</param>
        /// <param name="firstName">The first name of the contact</param>
        /// <param name="lastName">The last name of the contact</param>
        /// <param name="nickName">The nick name of the contact. An nickname can be used create the email of the contact. Also nickname is displayed in some Web pages instead of first name + last name.</param>
        /// <param name="companyId">the company id where user must be attached. if null take user company</param>
        /// <param name="isInitialized">Attribute to indicate if the account of the user is initialized. Default:false.</param>
        /// <param name="isCompanyAdmin">Attribute to indicate if the account of the user is administrator of the company</param>
        public async Task<SdkResult<Contact>> CreateUserAsync(string loginEmail, string password, string firstName, string lastName, string nickName, string companyId, bool? isInitialized, bool? isCompanyAdmin)
        {
            string url = "api/rainbow/admin/v1.0/users";
            string requestMethod = "POST";
            // An empty companyId is sent as null. Per the parameter docs, the server then attaches
            // the user to the caller's company.
            if (string.IsNullOrEmpty(companyId))
            {
                companyId = null;
            }
            var bodyParams = new Dictionary<string, dynamic>()
            {
                { "password", password },
                { "loginEmail", loginEmail },
                { "firstName", firstName },
                { "lastName", lastName },
                { "nickName", nickName },
                { "companyId", companyId },
                { "isInitialized" , isInitialized },
            };
            // Only an explicit true adds the admin roles. Null and false both leave the roles out
            // of the body, so the server applies its defaults.
            if (isCompanyAdmin == true)
            {
                bodyParams.Add("roles", new List<string>() { "user", "admin" });
                bodyParams.Add("adminType", new List<string>() { "company_admin" });
            }
            string jsonBody = UtilJson.ToJson(bodyParams);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                Contact contact = Contact.FromJson(false, apiResult.Data, "data");
                if (contact != null)
                    return new SdkResult<Contact>(contact);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "CreateUser"));
        }

        /// <summary>
        /// Update the password of a user
        /// </summary>
        /// <param name="userId">Id of the user to update</param>
        /// <param name="newPassword">the new password</param>
        /// <returns>
        /// Task of SdkResult with more information about result of the action
        /// </returns>
        public async Task<SdkResult<Contact>> UpdatePasswordAsync(string userId, string newPassword)
        {
            string url = "api/rainbow/admin/v1.0/users/" + userId;
            string requestMethod = "PUT";
            var bodyParams = new Dictionary<string, dynamic>()
                            {
                                { "password", newPassword }
                            };
            string jsonBody = UtilJson.ToJson(bodyParams);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody, null, "application/json").ConfigureAwait(false);
            if (apiResult.Success)
            {
                Contact contact = Contact.FromJson(false, apiResult.Data, "data");
                if (contact != null)
                    return new SdkResult<Contact>(contact);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "UpdatePassword"));
        }

        /// <summary>
        /// Update one user
        /// </summary>
        /// <param name="contact">Contact object contains info to update for the contact</param>
        /// <returns>
        /// Task of SdkResult with more information about result of the action
        /// </returns>
        public async Task<SdkResult<Contact>> UpdateUserAsync(Contact contact)
        {
            if (contact == null)
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "Contact", "UpdateUser"));

            // Peer is dereferenced without a check, so a Contact whose Peer is null throws here
            // instead of returning INVALID_PARAMETER.
            string userId = contact.Peer.Id;
            string url = "api/rainbow/admin/v1.0/users/" + userId;
            string requestMethod = "PUT";

            string jsonBody = Contact.ToJson(contact);
            if (jsonBody == null)
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "Contact", "UpdateUser"));

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody, null, "application/json").ConfigureAwait(false);
            if (apiResult.Success)
            {
                Contact contactResult = Contact.FromJson(false, apiResult.Data, "data");
                if (contactResult != null)
                    return new SdkResult<Contact>(contactResult);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "UpdateUser"));
        }

        public async Task<SdkResult<Contact>> RestoreUserAsync(Contact contact)
        {
            if (contact == null)
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "Contact", "UpdateUser"));

            // Only Peer.Id is used; no body is sent to the delete-cancelled endpoint.
            string userId = contact.Peer.Id;
            string url = "api/rainbow/admin/v1.0/users/" + userId + "/delete-cancelled";
            string requestMethod = "PUT";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json").ConfigureAwait(false);
            if (apiResult.Success)
            {
                Contact contactResult = Contact.FromJson(false, apiResult.Data, "data");
                if (contactResult != null)
                    return new SdkResult<Contact>(contactResult);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "RestoreUser"));
        }

        /// <summary>
        /// Ask the server a new valid token given an application Id, application Sercret Key (in some case the App secret key can be empty,
        /// user login (email) and password
        /// </summary>
        /// <param name="login">email of the user</param>
        /// <param name="password">password of the user</param>
        public async Task<SdkResult<string>> AskAuthenticationTokenOnBehalfAsync(string login, string password)
        {
            // The third argument false is passed to LoginAsync, and only the token string is
            // returned to the caller.
            SdkResult<ApplicationToken> apiResult = await application.LoginAsync(login, password, false).ConfigureAwait(false);
            if (apiResult.Success)
            {
                return new SdkResult<string>(apiResult.Data.Token);
            }
            else
                return new SdkResult<string>(apiResult.Result);
        }


        #region Networks
        /// <summary>
        /// Add a Network to otherUser network.
        /// </summary>
        /// <param name="userId">User add to the network of otherUser</param>
        /// <param name="otherUserId">User to add userId to his network</param>
        public async Task<SdkResult<bool>> AddUserToOtherUserNetworkAsync(string userId, string otherUserId)
        {
            string url = "api/rainbow/admin/v1.0/users/" + otherUserId + "/networks";
            string requestMethod = "POST";

            // userId is added to otherUserId's network, so the target user appears in the URL and
            // the user being added goes in the body.
            var bodyParams = new Dictionary<string, dynamic>()
            {
                { "users", new List<string>() {userId} },
                { "presence", true }
            };

            string jsonBody = UtilJson.ToJson(bodyParams);
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
        }
        #endregion Networks

        #region Presence

        /// <summary>
        /// Get all presences from a user.
        /// </summary>
        /// <param name="userId">User to retrieve the presences information</param>
        /// <param name="userJid">User jid_im to retrieve the presences information</param>
        /// <returns>
        /// a dictionnary of all presence when no error SdkResult
        /// </returns>
        public async Task<SdkResult<Dictionary<string, Presence>>> GetPresencesFromUserAsync(string userId, string userJid)
        {
            return await GetPresencesFromUserAsync(userId, userJid, true);
        }

        /// <summary>
        /// Presences are gathered from two arrays in the response: "jid_im" holds the messaging
        /// resources and "jid_tel" holds the telephony, calendar and other special resources. The
        /// result may be null when the response has neither array and no default presence is added.
        /// </summary>
        internal async Task<SdkResult<Dictionary<string, Presence>>> GetPresencesFromUserAsync(string userId, string userJid, bool useAdmin)
        {
            if (string.IsNullOrEmpty(userId))
                return new SdkResult<Dictionary<string, Presence>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "userId", "GetPresencesFromUser"));

            if (string.IsNullOrEmpty(userJid))
                return new SdkResult<Dictionary<string, Presence>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "userJid", "GetPresencesFromUser"));

            string requestMethod = "GET";
            // When the contact is found in the cache, its JID replaces the JID the caller passed
            // in, so the cached JID takes precedence over the argument.
            Contact contact = await application.GetContacts().GetContactByIdInCacheFirstAsync(userId).ConfigureAwait(false);
            if (contact != null)
                userJid = contact.Peer.Jid;
            // The basic-node JID of the user is compared with the current contact's basic-node JID
            // to decide whether each telephony-side presence belongs to the logged-in user.
            string basicNodeJid = Util.GetBasicNodeJid(userJid);
            bool isMobileOnline;
            string url;

            if (useAdmin)
                url = "api/rainbow/admin/v1.0/users/" + userId + "/presences";
            else
                url = "api/rainbow/enduser/v1.0/users/" + userId + "/presences";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Dictionary<string, Presence> userPresences = null;

                log.LogDebug("[GetPresencesFromUser] Content:[{Content}]", apiResult.Data);
                JSONNode data = JSON.Parse(apiResult.Data)["data"];
                if (data != null)
                {
                    JSONNode jidIm = data["jid_im"];
                    if (jidIm != null && jidIm.IsArray)
                    {
                        // Every messaging resource is created with the mobile-online flag set to
                        // true. The same local variable is reused later in each telephony case.
                        isMobileOnline = true;

                        if (userPresences == null)
                            userPresences = new Dictionary<string, Presence>();

                        foreach (JSONNode node in jidIm.Values)
                        {
                            string resource = UtilJson.AsString(node, "resource", "");
                            DateTime date = UtilJson.AsDateTime(node, "date");
                            string show = UtilJson.AsString(node, "show", "");
                            string status = UtilJson.AsString(node, "status", "");

                            // For messaging resources, ownership is decided by comparing user ids,
                            // not JIDs. The timestamp defaults to now and is replaced only when
                            // the server supplied a date.
                            var imPresence = new Presence(userId == currentContactId, contact, userJid, resource, isMobileOnline, DateTime.UtcNow, show, status);
                            if (date != DateTime.MinValue)
                                imPresence.Date = date;

                            Contacts.AddPresenceLevel(ref userPresences, imPresence);
                        }
                    }

                    JSONNode jidPhone = data["jid_tel"];
                    if (jidPhone != null && jidPhone.IsArray)
                    {
                        if (userPresences == null)
                            userPresences = new Dictionary<string, Presence>();

                        // The telephony array is enumerated as key/value pairs, unlike the
                        // messaging array, so each entry's fields are read through
                        // currentNode.Value.
                        foreach (KeyValuePair<string, JSONNode> currentNode in jidPhone)
                        {
                            string resource = UtilJson.AsString(currentNode.Value, "resource", "");
                            DateTime date = UtilJson.AsDateTime(currentNode.Value, "date");
                            string show = UtilJson.AsString(currentNode.Value, "show", "");
                            string status = UtilJson.AsString(currentNode.Value, "status", "");

                            switch (resource)
                            {
                                case "calendar":
                                    // "chat" is mapped to "online" for calendar, pcg2 and presence
                                    // resources. For phone, "chat" is instead the only value that
                                    // produces a presence at all.
                                    if (show == "chat")
                                        show = "online";

                                    DateTime until = UtilJson.AsDateTime(currentNode.Value, "until");
                                    // For calendar entries, the mobile-online slot carries the
                                    // applyCalendarPresence flag, and the "until" value is passed
                                    // to the Presence constructor.
                                    isMobileOnline = UtilJson.AsBoolean(currentNode.Value, "applyCalendarPresence", false);
                                    // The calendar presence always uses the resource name
                                    // "calendar" and a timestamp of now, ignoring the server's
                                    // date.
                                    var calendarPresence = new Presence(basicNodeJid == currentContactBasicNodeJid, contact, userJid, "calendar", isMobileOnline, DateTime.UtcNow, show, status, until);
                                    Contacts.AddPresenceLevel(ref userPresences, calendarPresence);
                                    break;

                                // A phone resource is added only while its show value is "chat";
                                // any other show value adds nothing for that resource.
                                case "phone":
                                    if (show == "chat")
                                    {
                                        var phonePresence = Presence.PresencePhone(basicNodeJid == currentContactBasicNodeJid, contact, userJid, status);
                                        Contacts.AddPresenceLevel(ref userPresences, phonePresence);
                                    }

                                    break;

                                case "pcg2":
                                    if (show == "chat")
                                        show = "online";

                                    isMobileOnline = true;
                                    var jitPresence = new Presence(basicNodeJid == currentContactBasicNodeJid, contact, userJid, resource, isMobileOnline, date, show, status);
                                    Contacts.AddPresenceLevel(ref userPresences, jitPresence);
                                    break;

                                case "presence":
                                    if (show == "chat")
                                        show = "online";

                                    // For the "presence" resource, the mobile-online slot carries
                                    // the applyMsTeamsPresence flag.
                                    isMobileOnline = UtilJson.AsBoolean(currentNode.Value, "applyMsTeamsPresence", false);
                                    var teamsPresence = new Presence(basicNodeJid == currentContactBasicNodeJid, contact, userJid, resource, isMobileOnline, date, show, status);
                                    Contacts.AddPresenceLevel(ref userPresences, teamsPresence);
                                    break;

                                // Resources with any other name are skipped silently.
                                default:
                                    break;
                            }
                        }
                    }
                }

                // Imagine we receive specific presences (except RESOURCE_TELEPHONY)
                // We will have to add a default presence in the list otherwise, the contact will be displayed online in the UI
                if (Contacts.PresencesWithOnlySpecificResources(userPresences))
                {
                    // PresencesWithOnlySpecificResources can report true while the dictionary is
                    // still null, so the dictionary is created here before anything is added to
                    // it.
                    if (userPresences == null)
                        userPresences = new Dictionary<string, Presence>();

                    Presence unavailablePresence = application.GetContacts().GetUnavailableOrOfflinePresence(contact);

                    // The "_default_resource_" key is added with Add, which throws if a presence
                    // with that key is already in the dictionary.
                    if (unavailablePresence != null)
                        userPresences.Add("_default_resource_", unavailablePresence);
                }

                return new SdkResult<Dictionary<string, Presence>>(userPresences);
            }

            // Only a failed HTTP request reaches this line. A successful response always returns
            // the dictionary above, even when it is null or empty.
            return new SdkResult<Dictionary<string, Presence>>(apiResult.Result);
        }
        #endregion Presence

        #region Guest

        /// <summary>
        /// Creates a new guest account in the application.
        /// The guest account is created active and not initialized.
        /// </summary>
        /// <param name="firstName">User's first name.</param>
        /// <param name="lastName">User's last name.</param>
        /// <param name="timeToLive">Indicates how long the account will be valid in seconds</param>
        /// <returns>
        ///     an object SdkResult&lt;Contact&gt;:<br></br>
        ///     - Data is the Guest user account if the request succeeded or null.<br></br>
        ///     - Result is an object describing the error if the request failed or null otherwise.
        /// </returns>
        public async Task<SdkResult<Contact>> CreateGuestUserAsync(string firstName, string lastName, double timeToLive)
        {
            return await InternalCreateGuestUserAsync(firstName, lastName, timeToLive).ConfigureAwait(false);
        }

        /// <summary>
        /// Create an anonymous user
        /// </summary>
        /// <param name="timeToLive">The number of seconds before the lifetime of the guest user ends</param>
        public async Task<SdkResult<Contact>> CreateAnonymousGuestUserAsync(double timeToLive)
        {
            return await InternalCreateGuestUserAsync(null, null, timeToLive).ConfigureAwait(false);
        }
        #endregion Guest

        #region TV
        /// <summary>
        /// Get the TV environments.
        /// </summary>
        /// <param name="activationCode">Activation code is retrieved when adding a new TV in the company.</param>
        /// <returns>
        /// A task of type SdkResult&lt;Environment&gt;
        /// </returns>
        public async Task<SdkResult<Environment>> GetTvEnvironmentAsync(string activationCode)
        {
            string url = "/api/rainbow/multienvironments/v1.0/tvs/environments";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
            {
                { "activationCode", activationCode}
            };

            // TV users are not Rainbow users - do not use the login to verify the HTTP Request sent to the service
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters, false).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Environment environment = Environment.FromJson(apiResult.Data, "data");
                if (environment != null)
                    return new SdkResult<Environment>(environment);
            }
            else
                return new SdkResult<Environment>(apiResult.Result);

            return new SdkResult<Environment>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Environment", "GetTVEnvironments"));
        }

        /// <summary>
        /// Activate a new TV.
        /// </summary>
        /// <param name="activationCode">Activation code of the TV to activate</param>
        /// <returns>
        /// A task of type SdkResult&lt;TVUser&gt;
        /// </returns>
        public async Task<SdkResult<TVUser>> ActivateTvAsync(string activationCode)
        {
            string url = "/api/rainbow/tv/v1.0/tvs/activate";
            string requestMethod = "PUT";

            var bodyParams = new Dictionary<string, dynamic>
            {
                { "activationCode", activationCode}
            };

            string jsonBody = UtilJson.ToJson(bodyParams);

            // TV users are not Rainbow users - do not use the login to verify the HTTP Request sent to the service
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody, null, "application/json", null, false).ConfigureAwait(false);

            if (apiResult.Success)
            {
                TVUser tvUser = TVUser.FromJson(apiResult.Data, "data");
                if (tvUser != null)
                    return new SdkResult<TVUser>(tvUser);
            }
            else
                return new SdkResult<TVUser>(apiResult.Result);

            return new SdkResult<TVUser>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TVUser", "ActivateTv"));
        }

        /// <summary>
        /// Create a new TV and attach it to the given company id.
        /// </summary>
        /// <param name="tv">The TV to create.</param>
        /// <returns>
        /// A task of type SdkResult&lt;Rainbow.Model.TV&gt; where the field Data gives the TV information if the call is successful
        /// </returns>
        public async Task<SdkResult<TV>> CreateTvAsync(TV tv)
        {
            string url = "/api/rainbow/tv/v1.0/tvs";
            string requestMethod = "POST";

            var bodyParams = new Dictionary<string, dynamic>
            {
                { "name", tv.Name},
                { "companyId", tv.CompanyId}
            };

            if (!string.IsNullOrWhiteSpace(tv.Location))
                bodyParams.Add("location", tv.Location);

            if (!string.IsNullOrWhiteSpace(tv.LocationDetail))
                bodyParams.Add("locationDetail", tv.LocationDetail);

            if (!string.IsNullOrWhiteSpace(tv.Room))
                bodyParams.Add("room", tv.Room);

            if (!string.IsNullOrWhiteSpace(tv.SubscriptionId))
                bodyParams.Add("subscriptionId", tv.SubscriptionId);

            string jsonBody = UtilJson.ToJson(bodyParams);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                TV tvCreated = TV.FromJson(apiResult.Data, "data");
                if (tvCreated != null)
                    return new SdkResult<TV>(tvCreated);
            }
            else
                return new SdkResult<TV>(apiResult.Result);

            return new SdkResult<TV>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TV", "CreateTv"));
        }

        /// <summary>
        /// Renew the activation code of a TV that can be used to reactivate it.
        /// </summary>
        /// <param name="tvId">Id of the TV to renew</param>
        /// <returns>
        /// A task of type SdkResult&lt;TV&gt;
        /// </returns>
        public async Task<SdkResult<TV>> RenewTvActivationCodeAsync(string tvId)
        {
            string url = "/api/rainbow/tv/v1.0/tvs/" + tvId + "/renewcode";
            string requestMethod = "PUT";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);

            if (apiResult.Success)
            {
                TV tvCreated = TV.FromJson(apiResult.Data, "data");
                if (tvCreated != null)
                    return new SdkResult<TV>(tvCreated);
            }
            else
                return new SdkResult<TV>(apiResult.Result);

            return new SdkResult<TV>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TV", "RenewTvActivationCode"));
        }

        /// <summary>
        /// Delete the TV specified by its tvId.
        /// </summary>
        /// <param name="tvId">tvId of the TV to delete</param>
        /// <returns>
        /// A task of type SdkResult&lt;bool&gt;
        /// </returns>
        public async Task<SdkResult<bool>> DeleteTvAsync(string tvId)
        {
            string url = "/api/rainbow/tv/v1.0/tvs/" + tvId;
            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the information of a TV (attached to a company).
        /// The TV contains then the list of users in a field array.
        /// TVUser is a specific object containing an indication is the TV is online.
        /// </summary>
        /// <param name="tvId">Id of the TV to get</param>
        /// <returns>
        /// A task of type SdkResult&lt;TV&gt; where the field Data gives the TV information if the call is successful.
        /// </returns>
        public async Task<SdkResult<TV>> GetTvAsync(string tvId)
        {
            string url = "api/rainbow/tv/v1.0/tvs/" + tvId;
            string requestMethod = "GET";
            var parameters = new Dictionary<string, object> { { "format", "full" } };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                TV tv = TV.FromJson(apiResult.Data, "data");
                if (tv != null)
                    return new SdkResult<TV>(tv);
            }
            else
                return new SdkResult<TV>(apiResult.Result);

            return new SdkResult<TV>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TV", "GetTv"));
        }

        /// <summary>
        /// Get the list of TV attached to the given company.
        /// </summary>
        /// <param name="companyId">Id of the company.</param>
        /// <param name="offset">Offset base of the request.</param>
        /// <param name="limit">Number of results wanted.</param>
        /// <returns>
        /// A task of type SdkResult&lt;TVsListData&gt;
        /// </returns>
        public async Task<SdkResult<TVsListData>> GetTvsAsync(string companyId, int offset = 0, int limit = 100)
        {
            string url = "api/rainbow/tv/v1.0/tvs";
            string requestMethod = "GET";
            var parameters = new Dictionary<string, dynamic>
            {
                { "limit", limit },
                { "offset", offset },
                { "format", "full" },
                { "companyId", string.IsNullOrWhiteSpace(companyId) ? "" : companyId }
            };

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, null, null, "application/json", parameters).ConfigureAwait(false);
            if (apiResult.Success)
            {
                TVsListData webinarsData = TVsListData.FromJson(apiResult.Data);
                if (webinarsData != null)
                    return new SdkResult<TVsListData>(webinarsData);
            }
            else
                return new SdkResult<TVsListData>(apiResult.Result);

            return new SdkResult<TVsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TVsResult", "GetTvs"));
        }
        #endregion

        #region PUSH Company warning
        /// <summary>
        /// This service allows to create a callback webhook
        /// </summary>
        /// <param name="companyId">id of the company for which a webhook is created</param>
        /// <param name="callbackUrl">The callback url used to do the http post </param>
        public async Task<SdkResult<CompanyEventWebHook>> CreateCompanyEventWebHookAsync(string companyId, string callbackUrl)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/webhooks";

            string requestMethod = "POST";
            // A new GUID is generated as the webhook token on each call and sent with the callback
            // URL.
            string token = Util.GetGUID();

            var bodyParams = new Dictionary<string, dynamic>
            {
                { "url", callbackUrl},
                { "token", token}
            };

            string jsonBody = UtilJson.ToJson(bodyParams);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanyEventWebHook eventWebHook = CompanyEventWebHook.FromJson(apiResult.Data, "data");
                if (eventWebHook != null)
                    return new SdkResult<CompanyEventWebHook>(eventWebHook);
            }
            else
                return new SdkResult<CompanyEventWebHook>(apiResult.Result);

            return new SdkResult<CompanyEventWebHook>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyEventWebHook", "CreateCompanyEventWebHookAsync"));
        }

        /// <summary>
        /// This method gets the list of webhooks created for a given companyid if exist
        /// </summary>
        /// <param name="companyId">id of the company</param>
        public async Task<SdkResult<List<CompanyEventWebHook>>> GetCompanyEventWebHookAsync(string companyId)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/webhooks";

            string requestMethod = "GET";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanyEventWebHookListData eventWebHookListData = CompanyEventWebHookListData.FromJson(apiResult.Data);
                if (eventWebHookListData != null)
                    return new SdkResult<List<CompanyEventWebHook>>(eventWebHookListData.Data);
            }
            else
                return new SdkResult<List<CompanyEventWebHook>>(apiResult.Result);

            return new SdkResult<List<CompanyEventWebHook>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyEventWebHook", "GetCompanyEventWebHookAsync"));
        }

        /// <summary>
        /// This service allows to delete a callback webhook
        /// </summary>
        /// <param name="companyId">The id of the company for which a webhook is created, and which will be deleted</param>
        /// <param name="companyEventWebHook"> The webhook to delete</param>
        public async Task<SdkResult<bool>> DeleteCompanyEventWebHookAsync(string companyId, CompanyEventWebHook companyEventWebHook)
        {
            if (companyEventWebHook == null)
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "CompanyEventWebHook", "DeleteCompanyEventWebHookAsync"));

            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/webhooks/" + companyEventWebHook.Id;

            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }

        /// <summary>
        /// This service allows to create a subscription to catch presence events on the given company
        /// </summary>
        public async Task<SdkResult<CompanyEventSubscription>> CreateCompanyEventSubscriptionAsync(string companyId, CompanyEventWebHook companyEventWebHook)
        {
            if (companyEventWebHook == null)
                return new SdkResult<CompanyEventSubscription>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "CompanyEventWebHook", "CreateCompanyEventSubscriptionAsync"));

            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/subscriptions";
            string requestMethod = "POST";
            // The subscription is always created for presence events, in the company domain,
            // targeting the same company, and is enabled immediately.
            var bodyParams = new Dictionary<string, dynamic>
            {
                { "webHookId", companyEventWebHook.Id},
                { "eventType", "presence"},
                { "domain", "company"},
                { "subscribedId", companyId},
                { "enabled", true}
            };
            string jsonBody = UtilJson.ToJson(bodyParams);

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanyEventSubscription companyEventSubscription = CompanyEventSubscription.FromJson(apiResult.Data, "data");
                if (companyEventSubscription != null)
                    return new SdkResult<CompanyEventSubscription>(companyEventSubscription);
            }
            else
                return new SdkResult<CompanyEventSubscription>(apiResult.Result);

            return new SdkResult<CompanyEventSubscription>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyEventSubscription", "CreateCompanyEventSubscriptionAsync"));
        }

        public async Task<SdkResult<List<CompanyEventSubscription>>> GetCompanyEventSubscriptionAsync(string companyId)
        {
            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/subscriptions";

            string requestMethod = "GET";

            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);

            if (apiResult.Success)
            {
                CompanyEventSubscriptionListData eventSubscriptionListData = CompanyEventSubscriptionListData.FromJson(apiResult.Data);
                if (eventSubscriptionListData != null)
                    return new SdkResult<List<CompanyEventSubscription>>(eventSubscriptionListData.Data);
            }
            else
                return new SdkResult<List<CompanyEventSubscription>>(apiResult.Result);

            return new SdkResult<List<CompanyEventSubscription>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyEventWebHook", "CreateCompanyEventWebHookAsync"));
        }

        public async Task<SdkResult<bool>> DeleteCompanyEventSubscriptionAsync(string companyId, CompanyEventSubscription companyEventSubscription)
        {
            if (companyEventSubscription == null)
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "CompanyEventSubscription", "DeleteCompanyEventSubscriptionAsync"));

            string url = "api/rainbow/admin/v1.0/companies/" + companyId + "/event-providers/subscriptions/" + companyEventSubscription.Id;

            string requestMethod = "DELETE";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, requestMethod).ConfigureAwait(false);
        }
        #endregion PUSH Company warning

        #endregion Public methods

        #region Internal methods
        internal Administration(Application application)
        {
            // The logger, the application reference and the comparers are all captured once, when
            // the object is constructed.
            log = LogFactory.CreateLogger<Administration>(application.LoggerPrefix);
            this.application = application;
            comparers = application.GetComparers();
        }

        internal void SetCurrentContactId(string contactId)
        {
            currentContactId = contactId;
        }

        /// <summary>
        /// The basic-node JID is derived once here and cached, because presence parsing compares
        /// against it for every resource.
        /// </summary>
        internal void SetCurrentContactJid(string contactJid)
        {
            currentContactJid = contactJid;
            currentContactBasicNodeJid = Util.GetBasicNodeJid(contactJid);
        }

        /// <summary>
        /// Guest accounts are built entirely here: a random login and password are generated and
        /// never returned to the caller, so the account can only be used through whatever the
        /// server sends back in the created Contact.
        /// </summary>
        internal async Task<SdkResult<Contact>> InternalCreateGuestUserAsync(string firstName, string lastName, double timeToLive)
        {
            // Check the expiration time (max 4 days)
            if (timeToLive > 345600 || timeToLive < 0)
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "TimeToLive property is incorrect must be:  0 < TimeToLive <= 345600 seconds (96h)", "InternalCreateGuestUser"));
            }

            string url = "api/rainbow/applications/v1.0/users";
            string requestMethod = "POST";

            // The login email is unique per call because it starts with a fresh GUID; the domain
            // part is the application's resource joined to its host name with a dot.
            string guestEmail = Util.GetGUID() + "@" + application.GetResource() + "." + application.GetHostName();
            // Upper-casing the GUID and appending a lowercase letter and a symbol produces a mix
            // of character classes, which is presumably what a password policy expects.
            string guestPassword = Util.GetGUID().ToUpper() + "a!";

            // timeToLive is checked above and sent in this body, so the request carries the
            // lifetime value.
            var bodyParams = new Dictionary<string, dynamic>()
            {
                { "loginEmail", guestEmail },
                { "password", guestPassword },
                { "isActive", true },
                { "isInitialized", false },
                { "roles", new List<string>() { "guest" } },
                { "accountType", "free" },
                { "firstName", firstName },
                { "lastName", lastName },
                { "timeToLive", timeToLive }
            };

            string jsonBody = UtilJson.ToJson(bodyParams);
            SdkResult<string> apiResult = await Util.RestRequestAsync(application.HttpClient, url, requestMethod, jsonBody).ConfigureAwait(false);
            if (apiResult.Success)
            {
                Contact contact = Contact.FromJson(false, apiResult.Data, "data");
                if (contact != null)
                    return new SdkResult<Contact>(contact);
            }
            else
                return new SdkResult<Contact>(apiResult.Result);

            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "InternalCreateGuestUserAsync"));
        }
        #endregion Internal methods
    }
}
