/*
 * Builds a bridged personal-auto Quote from a parsed ACORD request. ConvertToQuote creates the
 * Quote, stamps its identity and status, then calls a fixed sequence of virtual Load steps; each
 * step reads one branch of the ACORD tree and writes into the shared Quote property, and
 * FinalizeQuote runs last. The order matters: the program id and program version are set first and
 * key every catalog lookup, the term feeds payment-plan matching, and the mailing address is
 * numbered after the locations loaded before it. The Map methods translate ACORD codes into
 * catalog ids, returning 0 or a default when a code is blank or has no catalog entry. Subclasses
 * supply violations, coverages and body types, and may override any step.
 */
using CysaRio.Acord;
using CysaRio.Helpers.Extensions;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Quoting.Framework;
using Location = CysaRio.Quoting.Framework.Entities.Location;
using Coverage = CysaRio.Quoting.Framework.Entities.Coverage;
using AdditionalInterest = CysaRio.Quoting.Framework.Entities.AdditionalInterest;

/// <summary>
/// The ACORD Input Document contains all of the information about the client's request for a
/// quote.  This class populates information from the ACORD Input Document to
/// the Quote entity.
/// </summary>

namespace CysaRio.AgencyPortal.Logic.Processors.Bridging
{
    /// <summary>
    /// Subclasses must implement LoadViolations, BuildCoverage and MapBodyTypeId; every other step
    /// has a default. Conversion state lives in the Quote property, so each ConvertToQuote call
    /// replaces the reference to the previous Quote.
    /// </summary>
    public abstract class AbstractAcordToQuoteConverter
    {
        #region Variables
        /// <summary>
        /// Supplies the per-program, per-version catalogs (location types, relationship types,
        /// payment plans and so on) that turn ACORD codes into ids.
        /// </summary>
        protected readonly CatalogService catalogService;
        #endregion

        #region Properities
        /// <summary>
        /// The parsed ACORD request. It is read through null-conditional chains, so a missing
        /// branch leaves the matching Quote fields at their defaults rather than throwing.
        /// </summary>
        protected CysaRio.Acord.ACORD Acord { get; set; }
        /// <summary>
        /// Null until ConvertToQuote creates it. Most steps call ArgumentNullException.ThrowIfNull
        /// on it, so calling them directly before ConvertToQuote throws.
        /// </summary>
        protected Quote Quote { get; set; }
        #endregion

        #region Construct/Etc
        /// <summary>
        /// Only stores the ACORD tree and the catalog service; no conversion happens until
        /// ConvertToQuote is called.
        /// </summary>
        public AbstractAcordToQuoteConverter(CysaRio.Acord.ACORD acord, CatalogService catalog)
        {
            Acord = acord;
            this.catalogService = catalog;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the quote source id to 0 when a Quote exists. Unlike the Load steps, which throw,
        /// it does nothing when there is no Quote.
        /// </summary>
        protected virtual void SetQuoteSource()
        {
            if (Quote == null) { return; }
            Quote.QuoteSourceId = 0;
        }

        /// <summary>
        /// Populates the QuoteLookup with information from the ACORD input document.
        /// </summary>
        /// <returns></returns>
        protected virtual void LoadQuoteInformation()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Converts the current UTC time to the program's time. Only its Offset is used below,
            // so ProgramId must already be set by LoadProgramInformation.
            var mst = DateTimeOffset.UtcNow.ToProgramTime(Quote.ProgramId);

            // If the effective date is missing or does not parse, EffectiveDate and
            // TransactionEffectiveDate keep the values the new Quote already had.
            if (
                DateTime.TryParse
                (
                    Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.PersPolicy?.ContractTerm?.EffectiveDt, out DateTime effectiveDateTime
                )
            )
            {
                // Keeps only the calendar date and pins it to midnight at the program's current
                // offset. A parsed value at 14:30 becomes 00:00 on the same day, and any zone in
                // the ACORD text is discarded.
                Quote.EffectiveDate = new DateTimeOffset(effectiveDateTime.Year, effectiveDateTime.Month, effectiveDateTime.Day, 0, 0, 0, mst.Offset);
                Quote.TransactionEffectiveDate = Quote.EffectiveDate;
            }

            // Term defaults to 6 and changes only when NumUnits parses as an integer. "12" gives
            // 12, while a missing or non-numeric value such as "six" leaves 6.
            Quote.Term = 6;
            if (int.TryParse(Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.PersPolicy?.ContractTerm?.DurationPeriod?.NumUnits, out int term))
            {
                Quote.Term = term;
            }

            // Chooses the program version for the effective date. Every later catalog lookup
            // passes this ProgramVersionId, so this step must come before the steps that map
            // codes.
            Quote.ProgramVersionId = ProgramVersionSelector
                .GetProgramVersionId(Quote.ProgramId, Quote.EffectiveDate.Date, this.catalogService);
        }

        /// <summary>
        /// When the first insured has an address, adds it as a new location and makes it the
        /// mailing address. This step runs after LoadLocations, so it overwrites any MailingAddress
        /// chosen there. FinalizeQuote later merges or drops the duplicates this can create.
        /// </summary>
        protected virtual void LoadMailingAddress()
        {
            ArgumentNullException.ThrowIfNull(Quote);
            if (Quote.Locations == null)
                Quote.Locations = new List<Location>();

            //Mailing Address
            int mailLocationTypeId = catalogService.GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .Where(X => !String.IsNullOrWhiteSpace(X.Code))?
                .FirstOrDefault(X => X.Code.Equals("ma", StringComparison.CurrentCultureIgnoreCase))?.LocationTypeId ?? 0;

            // Only the first InsuredOrPrincipal and its first Addr are used. If either is absent,
            // no location is added and MailingAddress is left unchanged.
            Addr? primaryInsuredAddr = Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?
                .InsuredOrPrincipal?
                .FirstOrDefault()?
                .GeneralPartyInfo?
                .Addr?.FirstOrDefault();

            if (primaryInsuredAddr != null)
            {
                // The type is the catalog entry coded "ma", matched with case ignored and blank
                // codes skipped, or 0 if there is none. The number is one past the highest
                // existing location number: with locations 1 and 2 loaded this one becomes 3, and
                // with none it becomes 1.
                var mailingAddress = new Location
                {
                    Uuid = Guid.NewGuid().ToString(),
                    LocationNumber = Quote.Locations
                    .Select(X => X.LocationNumber)
                    .DefaultIfEmpty(0).Max() + 1,
                    Address1 = primaryInsuredAddr.Addr1,
                    Address2 = primaryInsuredAddr.Addr2,
                    City = primaryInsuredAddr.City,
                    State = primaryInsuredAddr.StateProvCd,
                    PostalCode = primaryInsuredAddr.PostalCode.Truncate(5),
                    County = primaryInsuredAddr.County,
                    LocationType = mailLocationTypeId
                };

                // Unit keywords (APT with an optional following character, UNIT, SUITE, SPC,
                // SPACE) are turned into a '#' marker. If the line already contains '#', the
                // keyword is removed so that no second marker appears; otherwise it is replaced
                // with " # ".
                if (!String.IsNullOrWhiteSpace(mailingAddress.Address1))
                {
                    string aptReplacement = mailingAddress.Address1.Contains("#") ? String.Empty : " # ";
                    mailingAddress.Address1 = mailingAddress.Address1
                        .RegexReplace(@"\b(APT.?|UNIT|SUITE|SPC|SPACE)\b", aptReplacement);
                }

                if (!String.IsNullOrWhiteSpace(mailingAddress.Address2))
                {
                    string aptReplacement = mailingAddress.Address2.Contains("#") ? String.Empty : " # ";
                    mailingAddress.Address2 = mailingAddress.Address2
                        .RegexReplace(@"\b(APT.?|UNIT|SUITE|SPC|SPACE)\b", aptReplacement);
                }

                Quote.Locations.Add(mailingAddress);
                Quote.MailingAddress = mailingAddress.LocationNumber;
            }
        }

        /// <summary>
        /// Each call starts a fresh Quote with a new RequestId, an empty binder number, Bridged
        /// type, New status and the current UTC bridging time. An override of any step must still
        /// provide the values later steps read: ProgramId, ProgramVersionId, Term, location numbers
        /// and driver relationships.
        /// </summary>
        public virtual Quote? ConvertToQuote()
        {
            Quote = new Quote();
            Quote.RequestId = Guid.NewGuid().ToString();
            Quote.BinderNumber = string.Empty;
            Quote.QuoteTypeId = QuoteType.Bridged;
            Quote.QuoteStatusId = QuoteStatusType.New;
            Quote.DateBridged = DateTime.UtcNow;
            // ProgramId is set first because LoadQuoteInformation uses it for the time conversion
            // and the version choice.
            LoadProgramInformation();
            LoadAgencyInformation();
            LoadQuoteInformation();
            LoadPolicyHolder();
            // Payment plan comes after quote information because plan matching filters on
            // Quote.Term.
            LoadPaymentPlan();
            LoadDrivers();
            LoadVehicles();
            LoadViolations();
            // Locations are loaded before the mailing address so the mailing location is numbered
            // after them and wins as MailingAddress.
            LoadLocations();
            LoadMailingAddress();
            // Runs last because it reconciles the location numbers and driver Uuids set by the
            // earlier steps.
            FinalizeQuote();

            return Quote;
        }

        /// <summary>
        /// Merges a mailing address that duplicates the garaging one and keeps at most one location
        /// each of the mailing and garaging types. It also renumbers a lone location to 1 and links
        /// the applicant driver to the primary insured. It needs a non-null Quote.Locations, which
        /// LoadLocations ensures.
        /// </summary>
        protected virtual void FinalizeQuote()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Matches the codes "ma" and "ga" exactly and case-sensitively. A missing code gives
            // 0, and the per-type cleanup below then targets locations whose type is 0.
            int mailingAddressTypeId = catalogService.GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.Code == "ma")?.LocationTypeId ?? 0;
            int garagingAddressTypeId = catalogService.GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.Code == "ga")?.LocationTypeId ?? 0;

            //Cleanup Address Quirks
            if (Quote.MailingAddress > 0 && Quote.GaragingAddress > 0 && Quote.MailingAddress != Quote.GaragingAddress)
            {
                // Example: garaging is location 1 and mailing is location 3, and SameAddress
                // reports them equal. MailingAddress becomes 1, and location 3 is removed.
                Location mailingAddress = Quote.Locations.FirstOrDefault(X => X.LocationNumber == Quote.MailingAddress);
                Location garagingAddress = Quote.Locations.FirstOrDefault(X => X.LocationNumber == Quote.GaragingAddress);

                if (mailingAddress != null && garagingAddress != null && mailingAddress.SameAddress(garagingAddress))
                {
                    Quote.MailingAddress = Quote.GaragingAddress;
                    Quote.Locations.Remove(mailingAddress);
                }
            }

            // When several locations have the mailing type, only the one numbered
            // Quote.MailingAddress is kept. If MailingAddress matches none of them, all
            // mailing-type locations are removed.
            if (Quote.Locations.Count(X => X.LocationType == mailingAddressTypeId) > 1) //Fix Mailing Address Locations
            {
                Location mailingAddress = Quote.Locations.FirstOrDefault(X => X.LocationNumber == Quote.MailingAddress);
                Quote.Locations.RemoveAll(X => X.LocationType == mailingAddressTypeId && X.LocationNumber != Quote.MailingAddress);
            }

            // Applies the same rule to garaging-type locations, keyed on Quote.GaragingAddress.
            if (Quote.Locations.Count(X => X.LocationType == garagingAddressTypeId) > 1)  //Fix Garaging Address Locations
            {
                Location garagingAddress = Quote.Locations.FirstOrDefault(X => X.LocationNumber == Quote.GaragingAddress);
                Quote.Locations.RemoveAll(X => X.LocationType == garagingAddressTypeId && X.LocationNumber != Quote.GaragingAddress);
            }

            // A single remaining location is renumbered to 1, and both references point to it; a
            // sole location 3 becomes 1. With two or more locations, the original numbers are
            // kept, gaps included.
            if (Quote.Locations.Count() == 1)
            {
                Quote.Locations[0].LocationNumber = 1;
                Quote.MailingAddress = 1;
                Quote.GaragingAddress = 1;
            }

            //Set Primary Driver Uuid to Primary Insured Uuid
            int applicantId = catalogService.GetRelationshipTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code == "applicant")?
                .RelationshipTypeId ?? 0;

            // The primary insured is the first insured of type 1, as LoadPolicyHolder assigns. The
            // applicant is the first driver whose relationship id equals the "applicant" catalog
            // id, which is 0 when that code is absent.
            Insured? primaryInsured = Quote.Insureds.FirstOrDefault(X => X.InsuredTypeId == 1);
            Driver? applicant = Quote.Drivers.FirstOrDefault(X => X.RelationshipId == applicantId);
            if (applicant != null)
            {
                // The applicant takes the primary insured's Uuid so both records share one
                // identity. Without a primary insured, it gets a new GUID; other drivers are
                // untouched.
                applicant.Uuid = primaryInsured?.Uuid ?? Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Converts each ACORD Location in document order, giving each one past the current highest
        /// number: 1, 2, 3 and so on on an empty list.
        /// </summary>
        protected virtual void LoadLocations()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            if (Quote.Locations == null)
                Quote.Locations = new List<Location>();

            foreach (CysaRio.Acord.Location acordLocation in Acord.InsuranceSvcRq?
                .PersAutoPolicyQuoteInqRq?
                .Location ?? new List<CysaRio.Acord.Location>())
            {
                Location? location = BuildLocation(acordLocation);
                if (location != null)
                {
                    location.LocationNumber = Quote.Locations
                    .Select(X => X.LocationNumber)
                    .DefaultIfEmpty(0).Max() + 1;

                    // The first location with type id 1 becomes the garaging address, and the
                    // first with type id 2 the mailing address, but only while those references
                    // are still 0. These are the catalog ids from MapLocationType compared
                    // directly with 1 and 2.
                    if (location.LocationType == 1 && Quote.GaragingAddress == 0)
                    {
                        Quote.GaragingAddress = location.LocationNumber;
                    }
                    if (location.LocationType == 2 && Quote.MailingAddress == 0)
                    {
                        Quote.MailingAddress = location.LocationNumber;
                    }
                    Quote.Locations.Add(location);
                }
            }
        }

        /// <summary>
        /// Maps an Acord Location element to a Quote Location entity
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected Location? BuildLocation(CysaRio.Acord.Location node)
        {
            // A Location without Addr gives a location whose address fields are null and whose
            // type comes from a null code, which is 0.
            Location location = new Location();
            location.Uuid = Guid.NewGuid().ToString();
            location.Address1 = node.Addr?.Addr1;
            location.Address2 = node.Addr?.Addr2;
            location.City = node.Addr?.City;
            location.State = node.Addr?.StateProvCd;
            // If Addr is null, the null-conditional skips the Truncate(5) call and PostalCode
            // becomes null.
            location.PostalCode = node.Addr?.PostalCode.Truncate(5);
            location.County = node.Addr?.County;
            // MapLocationType reads Quote.ProgramId and ProgramVersionId, so those must already be
            // set.
            location.LocationType = MapLocationType(node.Addr?.AddrTypeCd);

            // Uses the same unit-keyword rewrite as LoadMailingAddress, applied to both address
            // lines.
            if (!String.IsNullOrWhiteSpace(location.Address1))
            {
                string aptReplacement = location.Address1.Contains("#") ? String.Empty : " # ";
                location.Address1 = location.Address1
                    .RegexReplace(@"\b(APT.?|UNIT|SUITE|SPC|SPACE)\b", aptReplacement);
            }

            if (!String.IsNullOrWhiteSpace(location.Address2))
            {
                string aptReplacement = location.Address2.Contains("#") ? String.Empty : " # ";
                location.Address2 = location.Address2
                    .RegexReplace(@"\b(APT.?|UNIT|SUITE|SPC|SPACE)\b", aptReplacement);
            }

            return location;
        }

        /// <summary>
        /// Maps the location type code from an Acord Addr to the corresponding Quote LocationType
        /// </summary>
        /// <param name="addrTypeCd">The Acord address type code (e.g. "StreetAddress", "MailAddress")</param>
        /// <returns>The LocationTypeId from the catalog, or 0 if not found</returns>
        protected virtual int MapLocationType(string addrTypeCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Matching is case-insensitive. "StreetAddress" maps to the catalog code "ga", and
            // "MailAddress" or "MailingAddress" to "ma". Blank input returns 0; any other code
            // becomes an empty lookup, which gives 0 unless a catalog entry has an empty code.
            if (string.IsNullOrWhiteSpace(addrTypeCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookup = addrTypeCd.ToLower() switch
            {
                "streetaddress" => "ga",      // Garaging Address
                "mailaddress" => "ma",         // Mailing Address
                "mailingaddress" => "ma",      // Mailing Address (alternate)
                _ => ""                // Default/Other
            };

            // Find matching location type in quote program's catalog
            return this.catalogService.GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(
                X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?.LocationTypeId ?? 0;
        }

        /// <summary>
        /// Subclass step for violations. ConvertToQuote calls it after vehicles and before
        /// locations.
        /// </summary>
        protected abstract void LoadViolations();

        /// <summary>
        /// Subclass step that maps one ACORD coverage. LoadVehicle adds the result only when it is
        /// not null.
        /// </summary>
        protected abstract Coverage BuildCoverage(CysaRio.Acord.Coverage coverageNode);

        /// <summary>
        /// Loads each PersVeh under the personal-auto line in document order; an absent list loads
        /// nothing.
        /// </summary>
        protected virtual void LoadVehicles()
        {
            foreach (var acordVehicle in Acord.InsuranceSvcRq?
                .PersAutoPolicyQuoteInqRq?
                .PersAutoLineBusiness?
                .PersVeh ?? new List<PersVeh>())
            {
                LoadVehicle(acordVehicle);
            }
        }

        /// <summary>
        /// Maps an individual Acord PersVeh instance to a Quote PersonalAuto Vehicle Entity
        /// </summary>
        /// <param name="persVehicle"></param>
        /// <returns></returns>
        protected virtual Vehicle LoadVehicle(PersVeh persVehicle)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            if (Quote.Vehicles == null)
                Quote.Vehicles = new List<Vehicle>();
            // The new vehicle is added to Quote.Vehicles before it is numbered, so the maximum
            // below includes it with its initial number. With vehicles 1 and 2 present, it becomes
            // 3.
            Vehicle vehicle = Quote.Vehicles?.FluentAdd(new Vehicle());
            vehicle.Uuid = Guid.NewGuid().ToString();
            vehicle.VehicleNumber = Quote.Vehicles
                .Select(X => X.VehicleNumber)
                .DefaultIfEmpty(0)
                .Max() + 1;
            vehicle.VIN = persVehicle.VehIdentificationNumber;
            // Descriptive names win; the coded values are used only when Manufacturer or Model is
            // blank.
            vehicle.Make = String.IsNullOrWhiteSpace(persVehicle.Manufacturer) ? persVehicle.ManufacturerCd : persVehicle.Manufacturer;
            vehicle.Model = String.IsNullOrWhiteSpace(persVehicle.Model) ? persVehicle.ModelCd : persVehicle.Model;
            vehicle.BodyStyle = persVehicle.VehBodyTypeCd;
            vehicle.BodyTypeId = MapBodyTypeId(persVehicle.VehBodyTypeCd);
            vehicle.LicensePlate = persVehicle.LicensePlateNumber;
            vehicle.LicensePlateState = persVehicle.RegistrationStateProvCd;
            // Numeric and date fields are set only when they parse; otherwise the vehicle keeps
            // its initial values. Amounts must be whole integers, so a cost of "25000.50" is
            // skipped.
            if (int.TryParse(persVehicle.ModelYear, out int year))
            {
                vehicle.Year = year;
            }
            if (int.TryParse(persVehicle.NumCylinders, out int cylinders))
            {
                vehicle.Cylinders = cylinders;
            }
            if (DateTime.TryParse(persVehicle.PurchaseDt, out DateTime purchaseDate))
            {
                vehicle.PurchaseDate = purchaseDate;
            }
            if (int.TryParse(persVehicle.CostNewAmt?.Amt, out int costNew))
            {
                vehicle.CostNewAmount = costNew;
            }
            if (int.TryParse(persVehicle.EstimatedAnnualDistance?.NumUnits, out int annualMileage))
            {
                vehicle.AnnualMileage = annualMileage;
            }
            if (int.TryParse(persVehicle.DistanceOneWay?.NumUnits, out int oneWayMiles))
            {
                vehicle.OneWayMiles = oneWayMiles;
            }
            if (int.TryParse(persVehicle.OdometerReading?.NumUnits, out int odometer))
            {
                vehicle.OdometerReading = odometer;
            }
            // Indicator flags are true only for the exact string "1". Null, "Y", "true" and any
            // other value give false.
            vehicle.HasDaytimeRunningLights = persVehicle.DaytimeRunningLightInd == "1";
            vehicle.IsFourWheelDrive = persVehicle.FourWheelDriveInd == "1";
            vehicle.PurchasedNew = persVehicle.NewVehInd == "1";
            vehicle.IsSalvaged = persVehicle.SalvagedInd == "1";
            vehicle.HasAntiLockBrakes = MapAntilockBrakes(persVehicle.AntiLockBrakeCd);
            vehicle.PerformanceTypeId = MapPerformanceType(persVehicle.VehPerformanceCd);
            vehicle.PrimaryUseTypeId = MapPrimaryUseTypeId(persVehicle.VehUseCd);
            vehicle.RestraintTypeId = MapRestraintType(persVehicle.AirBagTypeCd);

            // Each vehicle starts with a new, empty coverage list before its ACORD coverages are
            // mapped.
            vehicle.Coverages = new List<Coverage>();
            foreach (var coverageNode in persVehicle.Coverage ?? new List<CysaRio.Acord.Coverage>())
            {
                var coverage = BuildCoverage(coverageNode);
                if (coverage != null)
                    vehicle.Coverages.Add(coverage);
            }

            foreach (CysaRio.Acord.AdditionalInterest interest in persVehicle.AdditionalInterest ?? new List<CysaRio.Acord.AdditionalInterest>())
            {
                var interestName = interest.GeneralPartyInfo?.NameInfo?.CommlName?.CommercialName;
                // Interests with a blank name, or named "None" in any case, are skipped.
                if (String.IsNullOrWhiteSpace(interestName) || interestName.Equals("None", StringComparison.CurrentCultureIgnoreCase))
                    continue;

                // Interests are stored on the quote and linked to the vehicle by VehicleNumber.
                // Only the first address is copied, and its postal code is kept whole, unlike
                // location postal codes.
                AdditionalInterest quoteInterest = Quote.AdditionalInterests.FluentAdd(new AdditionalInterest());
                quoteInterest.Uuid = Guid.NewGuid().ToString();
                quoteInterest.Name = interestName;
                quoteInterest.VehicleNumber = vehicle.VehicleNumber;
                quoteInterest.InterestTypeId = MapInterestType(interest.AdditionalInterestInfo?.NatureInterestCd);
                Addr? interestAddr = interest.GeneralPartyInfo?.Addr?.FirstOrDefault();
                if (interestAddr != null)
                {
                    quoteInterest.Address1 = interestAddr.Addr1;
                    quoteInterest.Address2 = interestAddr.Addr2;
                    quoteInterest.City = interestAddr.City;
                    quoteInterest.State = interestAddr.StateProvCd;
                    quoteInterest.PostalCode = interestAddr.PostalCode;
                }
            }

            // Stores the ACORD Id as RaterId and the location reference as LocationRef in the
            // vehicle metadata, only when they are non-blank.
            if (!String.IsNullOrWhiteSpace(persVehicle.Id))
            {
                vehicle.Metadata.Set("RaterId", persVehicle.Id);
            }

            if (!String.IsNullOrWhiteSpace(persVehicle.LocationRef))
            {
                vehicle.Metadata.Set("LocationRef", persVehicle.LocationRef);
            }

            return vehicle;
        }

        /// <summary>
        /// Subclass step that maps the body type code; the raw code is also kept in BodyStyle.
        /// </summary>
        protected abstract int MapBodyTypeId(string vehBodyTypeCd);

        /// <summary>
        /// Maps the interest type code from an Acord AdditionalInterest to the corresponding Quote InterestType
        /// </summary>
        /// <param name="natureInterestCd"></param>
        /// <returns></returns>
        protected virtual int MapInterestType(string natureInterestCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Input is lowercased, then translated: "LossP" and "LendLoss" map to "losspayee", and
            // "AInt" and "Leasd" map to "additionalinterest". Blank input returns 0, and unknown
            // codes become an empty lookup.
            if (string.IsNullOrWhiteSpace(natureInterestCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookup = natureInterestCd.ToLower() switch
            {
                "lossp" => "losspayee",     // Loss Payee
                "aint" => "additionalinterest",          // Additional Insured
                "leasd" => "additionalinterest",          // Leased Vehicle Additional Interest
                "lendloss" => "losspayee",       // Lienholder, Loss Payee
                _ => ""           // Default/Other
            };

            // Find matching interest type in quote program's catalog
            return this.catalogService.GetAdditionalInterestTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?.AdditionalInterestTypeId ?? 0;
        }

        /// <summary>
        /// Maps the restraint type code from an Acord AirBagTypeCd to the corresponding Quote RestraintType
        /// </summary>
        /// <param name="airBagTypeCd"></param>
        /// <returns></returns>
        protected virtual int MapRestraintType(string airBagTypeCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // No translation table is used: the lowercased ACORD code is matched, case ignored,
            // against the restraint type codes in the catalog, and no match gives 0.
            if (string.IsNullOrWhiteSpace(airBagTypeCd))
                return 0;

            string lookup = airBagTypeCd.ToLower();

            return this.catalogService.GetRestraintTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?.RestraintTypeId ?? 0;
        }

        /// <summary>
        /// Maps the primary use type code from an Acord VehUseCd to the corresponding Quote PrimaryUseType
        /// </summary>
        /// <param name="vehUseCd"></param>
        /// <returns></returns>
        protected virtual int MapPrimaryUseTypeId(string vehUseCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            if (string.IsNullOrWhiteSpace(vehUseCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookup = vehUseCd.ToLower() switch
            {
                "pl" => "pleasure",      // Pleasure Use
                "bu" => "business",      // Business Use
                "co" => "commute",       // Commuting
                _ => ""              // Default/Other
            };

            // Find matching primary use type in quote program's catalog
            return this.catalogService.GetPrimaryUseTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?.PrimaryUseTypeId ?? 0;
        }

        /// <summary>
        /// Maps the performance type code from an Acord VehPerformanceCd to the corresponding Quote PerformanceType
        /// </summary>
        /// <param name="vehPerformanceCd"></param>
        /// <returns></returns>
        protected virtual int MapPerformanceType(string vehPerformanceCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Works like MapRestraintType: the code is matched directly against the performance
            // type codes in the catalog.
            if (string.IsNullOrWhiteSpace(vehPerformanceCd))
                return 0;

            string lookup = vehPerformanceCd.ToLower();

            return this.catalogService.GetPerformanceTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?.PerformanceTypeId ?? 0;
        }

        /// <summary>
        /// Maps the anti-lock brake code from ACORD to a boolean indicating whether the vehicle has anti-lock brakes
        /// </summary>
        /// <param name="antiLockBrakeCd">The ACORD code (e.g. "AllWheel", "None")</param>
        /// <returns>True if the vehicle has anti-lock brakes, false otherwise</returns>
        protected virtual bool MapAntilockBrakes(string? antiLockBrakeCd)
        {
            // Only the exact, case-sensitive "AllWheel" returns true. "allwheel", "None", blank or
            // any other code returns false.
            if (string.IsNullOrWhiteSpace(antiLockBrakeCd))
                return false;

            // Map ACORD codes to boolean
            // "AllWheel" indicates anti-lock brakes present
            // "None" or other values indicate no anti-lock brakes
            if (antiLockBrakeCd == "AllWheel")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Drivers whose given name and surname are both blank are skipped and get no driver
        /// number. All others go through LoadDriver in document order.
        /// </summary>
        protected virtual void LoadDrivers()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            foreach (CysaRio.Acord.PersDriver acordDriver in Acord.InsuranceSvcRq?
                .PersAutoPolicyQuoteInqRq?
                .PersAutoLineBusiness?.PersDriver ?? new List<CysaRio.Acord.PersDriver>())
            {
                string? fName = acordDriver.GeneralPartyInfo?.NameInfo?.PersonName?.GivenName;
                string? lName = acordDriver.GeneralPartyInfo?.NameInfo?.PersonName?.Surname;

                if (String.IsNullOrWhiteSpace(fName) && String.IsNullOrWhiteSpace(lName))
                    continue;

                LoadDriver(acordDriver);
            }
        }

        protected virtual void LoadDriver(PersDriver persDriver)
        {
            // Every loaded driver, excluded ones included, gets minimum details. An excluded
            // driver stops here, keeping only names, birth date, marital status, relationship,
            // metadata, exclusion flag and number.
            Driver driver = LoadMinimumDriverDetails(persDriver);

            if (driver.IsExcluded)
                return;

            // SR-22 is requested only when the filing status code is exactly "Y".
            driver.SR22Requested = persDriver.PersDriverInfo?.FinancialResponsibilityFiling?.FilingStatusCd == "Y";

            if (DateTime.TryParse(persDriver.PersDriverInfo?.MatureDriverCourseDt, out DateTime matureDriverCourseDt))
            {
                driver.CertificateDate = matureDriverCourseDt;
            }

            driver.EmploymentStatusId = MapEmploymentStatus(persDriver.DriverInfo?.PersonInfo?.OccupationClassCd);

            // LicenseInfo is set only when the ACORD driver has a DriversLicense element;
            // otherwise it stays as it was.
            License? driversLicense = LoadLicenseInfo(persDriver);
            if (driversLicense != null)
            {
                driver.LicenseInfo = driversLicense;
            }
        }

        protected virtual License? LoadLicenseInfo(PersDriver persDriver)
        {
            if (persDriver.DriverInfo?.DriversLicense == null)
                return null;

            License license = new License();
            license.Uuid = Guid.NewGuid().ToString();
            // Date licensed is set only when it parses. Status comes from the license class code
            // through MapLicenseStatus.
            if (DateTime.TryParse(persDriver.DriverInfo?.DriversLicense?.LicensedDt, out DateTime dateLicensed))
            {
                license.DateLicensed = dateLicensed;
            }
            license.LicenseNumber = persDriver.DriverInfo?.DriversLicense?.DriversLicenseNumber;
            license.LicenseState = persDriver.DriverInfo?.DriversLicense?.StateProvCd;
            license.LicenseStatusId = MapLicenseStatus(persDriver.DriverInfo?.DriversLicense?.LicenseClassCd);
            return license;
        }

        protected virtual Driver LoadMinimumDriverDetails(PersDriver persDriver)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // The driver is added to Quote.Drivers first and numbered afterwards, so the maximum
            // includes it with its initial number. With drivers 1 and 2 present, it becomes 3.
            Driver driver = Quote.Drivers.FluentAdd(new Driver());
            driver.Uuid = Guid.NewGuid().ToString();
            driver.FirstName = persDriver.GeneralPartyInfo?.NameInfo?.PersonName?.GivenName;
            driver.MiddleName = persDriver.GeneralPartyInfo?.NameInfo?.PersonName?.OtherGivenName;
            driver.LastName = persDriver.GeneralPartyInfo?.NameInfo?.PersonName?.Surname;
            if (DateTime.TryParse(persDriver.DriverInfo?.PersonInfo?.BirthDt, out DateTime dob))
            {
                driver.DateOfBirth = dob;
            }
            driver.MaritalStatusId = MapMaritalStatus(persDriver.DriverInfo?.PersonInfo?.MaritalStatusCd);
            driver.RelationshipId = MapDriverRelationship(persDriver.PersDriverInfo?.DriverRelationshipToApplicantCd);
            if (driver.Metadata == null)
                driver.Metadata = new MetaData();
            // Unlike vehicles, the ACORD Id is stored as RaterId even when it is null or blank.
            driver.Metadata.Set("RaterId", persDriver.Id);
            // A driver is excluded only when DriverTypeCd is exactly "E".
            driver.IsExcluded = persDriver.PersDriverInfo?.DriverTypeCd == "E";
            driver.DriverNumber = Quote.Drivers
                .Select(X => X.DriverNumber)
                .DefaultIfEmpty(0).Max() + 1;
            return driver;
        }

        protected virtual void LoadPaymentPlan()
        {
            ArgumentNullException.ThrowIfNull(Quote);
            // With no catalog plans for the program version, no payment plan is set.
            var paymentPlans = catalogService.GetPaymentPlans(Quote.ProgramId, Quote.ProgramVersionId);
            if (paymentPlans.IsNullOrEmpty())
                return;

            PaymentOption? quotePaymentPlan = Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.PersPolicy?.PaymentOption?.FirstOrDefault();
            if (quotePaymentPlan != null)
            {
                decimal depositPercentage = 0;
                int installments = 0;
                // Unparsable values stay 0. Example: with term 6, DownPaymentPct "25" and
                // NumPayments "5" match a 6-month plan with DownPayment 25 and 5 payments. Decimal
                // equality also lets "25.0" match 25.
                Decimal.TryParse(quotePaymentPlan.DownPaymentPct, out depositPercentage);
                int.TryParse(quotePaymentPlan.NumPayments, out installments);
                var foundPaymentPlan = paymentPlans.FirstOrDefault(X => X.Term == Quote.Term && X.NumberOfPayments == installments && X.DownPayment == depositPercentage);
                if (foundPaymentPlan != null)
                {
                    Quote.PaymentPlan = new PaymentPlan();
                    Quote.PaymentPlan.Uuid = Guid.NewGuid().ToString();
                    Quote.PaymentPlan.PaymentPlanListId = foundPaymentPlan.PaymentPlanListId;
                    Quote.PaymentPlan.PlanDescription = foundPaymentPlan.Description;
                    Quote.PaymentPlan.NumberOfPayments = foundPaymentPlan.NumberOfPayments;
                }
            }

            // Runs when there is no PaymentOption or nothing matched. It takes the first plan for
            // the term marked default; if none exists, PaymentPlan stays null.
            if (Quote.PaymentPlan == null)
            {
                var foundPaymentPlan = paymentPlans.FirstOrDefault(X => X.Term == Quote.Term && X.IsDefault);
                if (foundPaymentPlan != null)
                {
                    Quote.PaymentPlan = new PaymentPlan();
                    Quote.PaymentPlan.Uuid = Guid.NewGuid().ToString();
                    Quote.PaymentPlan.PaymentPlanListId = foundPaymentPlan.PaymentPlanListId;
                    Quote.PaymentPlan.PlanDescription = foundPaymentPlan.Description;
                    Quote.PaymentPlan.NumberOfPayments = foundPaymentPlan.NumberOfPayments;
                }
            }
        }

        protected virtual void LoadPolicyHolder()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Only the first InsuredOrPrincipal is used; without one, no insured is added.
            InsuredOrPrincipal? primaryInsured = Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.InsuredOrPrincipal?.FirstOrDefault();
            if (primaryInsured == null)
                return;

            if (Quote.Insureds == null)
                Quote.Insureds = new List<Insured>();

            Insured quoteInsured = Quote.Insureds.FluentAdd(new Insured());
            quoteInsured.Uuid = Guid.NewGuid().ToString();
            quoteInsured.FirstName = primaryInsured.GeneralPartyInfo?.NameInfo?.PersonName?.GivenName;
            quoteInsured.MiddleName = primaryInsured.GeneralPartyInfo?.NameInfo?.PersonName?.OtherGivenName;
            quoteInsured.LastName = primaryInsured.GeneralPartyInfo?.NameInfo?.PersonName?.Surname;
            quoteInsured.GenderId = MapGenderId(primaryInsured.InsuredOrPrincipalInfo?.PersonInfo?.GenderCd);
            // Type 1 marks the primary insured that FinalizeQuote looks for.
            quoteInsured.InsuredTypeId = 1;

            if (DateTime.TryParse(primaryInsured.InsuredOrPrincipalInfo?.PersonInfo?.BirthDt, out DateTime insuredBirthdate))
            {
                quoteInsured.DateOfBirth = insuredBirthdate;
            }
            // The cell phone is found by PhoneTypeCd "Cell", while home and business phones are
            // found by CommunicationUseCd. Each takes the first match.
            if (primaryInsured?.GeneralPartyInfo?.Communications != null)
            {
                PhoneInfo? cellPhone = primaryInsured.GeneralPartyInfo?.Communications?.PhoneInfo?.FirstOrDefault(X => X.PhoneTypeCd == "Cell");
                if (cellPhone != null)
                {
                    // Non-digits are stripped and only the last ten digits are kept. "+1 (555)
                    // 123-4567" gives "15551234567", which is cut to "5551234567"; shorter numbers
                    // stay as they are.
                    quoteInsured.CellPhone = cellPhone.PhoneNumber.RegexReplace(@"[^\d]", "");
                    if (quoteInsured.CellPhone.Length > 10)
                    {
                        quoteInsured.CellPhone = quoteInsured.CellPhone.Substring(quoteInsured.CellPhone.Length - 10);
                    }
                }

                PhoneInfo? homePhone = primaryInsured.GeneralPartyInfo?.Communications?.PhoneInfo?.FirstOrDefault(X => X.CommunicationUseCd == "Home");
                if (homePhone != null)
                {
                    quoteInsured.HomePhone = homePhone.PhoneNumber.RegexReplace(@"[^\d]", "");
                    if (quoteInsured.HomePhone.Length > 10)
                    {
                        quoteInsured.HomePhone = quoteInsured.HomePhone.Substring(quoteInsured.HomePhone.Length - 10);
                    }
                }

                PhoneInfo? businessPhone = primaryInsured.GeneralPartyInfo?.Communications?.PhoneInfo?.FirstOrDefault(X => X.CommunicationUseCd == "Business");
                if (businessPhone != null)
                {
                    quoteInsured.WorkPhone = businessPhone.PhoneNumber.RegexReplace(@"[^\d]", "");
                    if (quoteInsured.WorkPhone.Length > 10)
                    {
                        quoteInsured.WorkPhone = quoteInsured.WorkPhone.Substring(quoteInsured.WorkPhone.Length - 10);
                    }
                }

                // Only the first email entry is used.
                EmailInfo? email = primaryInsured.GeneralPartyInfo?.Communications?.EmailInfo?.FirstOrDefault();
                if (email != null)
                {
                    quoteInsured.Email = email.EmailAddr;
                }
            }
        }

        protected virtual void LoadAgencyInformation()
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Only the producer code is read, from the producer's contract number.
            Quote.ProducerCode = Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.Producer?.ProducerInfo?.ContractNumber;
            // Note: Input document does not contain sufficient information to pre-populate the agency identification.
            return;
        }

        protected virtual void LoadProgramInformation()
        {
            ArgumentNullException.ThrowIfNull(Quote);
            if (this.Quote == null) { return; }
            // ProgramId is fixed at 1; another program requires overriding this step.
            this.Quote.ProgramId = 1;
        }

        protected virtual int MapDriverRelationship(string? driverRelationshipToApplicantCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            if (string.IsNullOrWhiteSpace(driverRelationshipToApplicantCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookupValue = driverRelationshipToApplicantCd switch
            {
                "IN" => "applicant",      // Insured (Applicant)
                "RE" => "relatedOther",          // Related
                "OT" => "other",          // Other
                "CH" => "child",      // Child
                "PA" => "parent",     // Parent
                "SP" => "spouse",    // Spouse
                _ => ""            // Default/No Related
            };

            // Find matching relationship type in quote program's catalog
            return catalogService.GetRelationshipTypes(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookupValue, StringComparison.CurrentCultureIgnoreCase))?
                .RelationshipTypeId ?? 0;
        }

        protected virtual int MapEmploymentStatus(string occupationClassCd)
        {
            if (string.IsNullOrWhiteSpace(occupationClassCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookupCode = occupationClassCd switch
            {
                "SE" => "selfemployed",
                "MI" => "military",
                "HO" => "homemaker",
                "ST" => "student",
                "RET" => "retired",
                "UNEM" => "unemployed",
                "EM" => "employed",
                _ => "" // Default/Other
            };

            return 0;
        }

        protected virtual GenderType MapGenderId(string genderCd)
        {
            if (string.IsNullOrWhiteSpace(genderCd))
                return GenderType.Unknown;

            // Map ACORD codes to Quote lookup codes
            // M = Male, F = Female, X = Non-Binary, U = Unknown
            if (genderCd.StartsWith("M"))
                return GenderType.Male;
            else if (genderCd.StartsWith("F"))
                return GenderType.Female;
            else if (genderCd.StartsWith("X"))
                return GenderType.Undisclosed;
            else
                return GenderType.Unknown;
        }

        protected virtual int MapLicenseStatus(string licenseClassCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // Input is lowercased first. "Active" maps to "valid", "International" to "foreign",
            // "Suspended" and "Suspended SR" to "suspended", and "IDCard" to "idCard".
            if (string.IsNullOrWhiteSpace(licenseClassCd))
                return 0;

            // Map Acord codes to Quote lookup codes
            string lookup = licenseClassCd.ToLower() switch
            {
                "active" => "valid",      // Valid
                "international" => "foreign",          // Foreign
                "suspended sr" => "suspended",          // Suspended
                "suspended" => "suspended",          // Suspended
                "idcard" => "idCard",          // ID Card
                _ => ""            // Default/Other
            };

            // Find matching license status in quote program's catalog
            return catalogService.GetLicenseStatuses(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookup, StringComparison.CurrentCultureIgnoreCase))?
                .LicenseStatusId ?? 0;
        }

        /// <summary>
        /// Maps ACORD marital status code to Quote lookup code
        /// </summary>
        /// <param name="maritalStatusCd">ACORD marital status code (M=Married, S=Single, etc.)</param>
        /// <returns>The MaritalStatusId from the catalog, or 0 if not found</returns>
        protected virtual int MapMaritalStatus(string maritalStatusCd)
        {
            ArgumentNullException.ThrowIfNull(Quote);

            // The switch is case-sensitive: only "M" and "S" are translated, and "m" or codes such
            // as "D" become an empty lookup.
            if (string.IsNullOrWhiteSpace(maritalStatusCd))
                return 0;

            // Map ACORD codes to Quote lookup codes
            string lookupCode = maritalStatusCd switch
            {
                "M" => "married",      // Married
                "S" => "single",       // Single
                _ => ""           // Default/Other
            };

            // Find matching marital status in quote program's catalog
            return catalogService.GetMaritalStatuses(Quote.ProgramId, Quote.ProgramVersionId)?
                .FirstOrDefault(X => X.Code.Equals(lookupCode, StringComparison.CurrentCultureIgnoreCase))?
                .MaritalStatusId ?? 0;
        }
        #endregion
    }
}
